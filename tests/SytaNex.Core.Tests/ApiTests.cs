/*
 * Drives Api through FakeServer, which hands each request the next canned reply and records it
 * with its body. It checks that each settings call becomes a JSON PATCH to its api/v1 section, and
 * that a failing status comes back as an exception.
 */
using System.Net;

namespace SytaNex.Tests;

public class ApiTests
{
    [Fact]
    public async Task PatchesTheAccountsSettings()
    {
        // Three OK replies, one for each call. A fourth request would find none left and throw.
        var server = new FakeServer("{}", "{}", "{}");
        var api = new Api(server.Client());

        await api.SetChallenge(true);
        // The expected body also carries voice_messages and replays as true, although the call
        // names only replay_audio_fix and pause.
        await api.SetAppSwitches(replayAudioFix: true, pause: false);
        await api.SetBlogNotifications(true);

        Assert.All(server.Sent, s => Assert.Equal((HttpMethod.Patch, "application/json"), (s.Request.Method, s.Request.Content!.Headers.ContentType!.MediaType)));
        Assert.Equal(
        [
            ("https://sytanex.example/api/v1/chat", """{"challenge":true}"""),
            ("https://sytanex.example/api/v1/app_switches", """{"replay_audio_fix":true,"voice_messages":true,"replays":true,"pause":false}"""),
            ("https://sytanex.example/api/v1/app_switches", """{"blog_notifications":true}"""),
        ], server.Sent.Select(s => (s.Request.RequestUri!.ToString(), s.Body)));
    }

    [Fact]
    public async Task AFailingStatusThrows()
    {
        // The single reply is a 401, which is expected to surface as HttpRequestException.
        var api = new Api(new FakeServer([(HttpStatusCode.Unauthorized, "{}")]).Client());

        await Assert.ThrowsAsync<HttpRequestException>(() => api.SetChallenge(false));
    }
}
