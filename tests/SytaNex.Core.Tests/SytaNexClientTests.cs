/*
 * Checks SytaNexClient against FakeServer. It covers the endpoints, queries and bodies it sends
 * for the station, now playing, both schedules, the Mastodon feed, replays, messages, problem
 * reports and push, and how it maps replies to results or exceptions. Clients built with no base
 * address are expected to use SytaNexClient.LiveSite. The calendar addresses are built without
 * sending anything.
 */
using System.Net;
using System.Text.Json;

namespace SytaNex.Tests;

public class SytaNexClientTests
{
    /// <summary>
    /// One presenter JSON shared by the now-playing and schedule replies.
    /// </summary>
    const string Presenter = """{"id":7,"name":"Robin","page":"https://sytanex.example/robin","mastodon":"@robin@social.example","phone":null,"can_message":true}""";

    [Fact]
    public async Task ReadsTheStation()
    {
        var server = new FakeServer("""
            {"timezone":"America/New_York",
             "streams":{"sytanex":"https://s/live","escape":"https://s/escape","sytanex_timeshift":"https://s/live.m3u8"},
             "mastodon":{"server":"https://social.example","hashtag":"SytaNex"},
             "audio_max_bytes":5000000,"text_max_length":2000,
             "app":{"replays":false,"voice_messages":false,"escape_messages":true}}
            """);

        var station = await new SytaNexClient(server.Client()).GetStationAsync();

        // The test client has no base address, so the request is expected to go to the live site.
        Assert.Equal(new Uri(SytaNexClient.LiveSite, "api/v1/station"), server.Sent[0].Request.RequestUri);
        // The reply has no fourth stream, so the fourth field is expected to be null; snake_case
        // keys map to the record's properties.
        Assert.Equal(new Streams("https://s/live", "https://s/escape", "https://s/live.m3u8", null), station.Streams);
        Assert.Equal(new MastodonInfo("https://social.example", "SytaNex"), station.Mastodon);
        Assert.Equal(new AppSwitches(Replays: false, VoiceMessages: false, EscapeMessages: true), station.App);
        Assert.Equal((5000000L, 2000), (station.AudioMaxBytes, station.TextMaxLength));
    }

    [Fact]
    public async Task ReadsWhatIsPlaying()
    {
        var server = new FakeServer($$"""
            {"sytanex":{"type":"show","show":{"title":"Spores","kind":"live","guest_host":true},"presenter":{{Presenter}},"song":"Fungi - Caps","can_message":true},
             "escape":{"show":{"title":"The Shadow","page":"https://e/shadow"},"song":"Theme","titles":[{"title":"The Shadow","start":"2026-01-14T20:00:00-05:00"}]} }
            """);

        // With a base address given, requests resolve against it instead of the live site.
        var now = await new SytaNexClient(server.Client("https://site.example/")).GetNowPlayingAsync();

        Assert.Equal("https://site.example/api/v1/now-playing", server.Sent[0].Request.RequestUri!.ToString());
        Assert.Equal(("show", "Spores", true, "Robin", "Fungi - Caps", true),
            (now.Sytanex.Type, now.Sytanex.Show.Title, now.Sytanex.Show.GuestHost, now.Sytanex.Presenter.Name, now.Sytanex.Song, now.Sytanex.CanMessage));
        Assert.Equal(("The Shadow", "Theme"), (now.Escape.Show.Title, now.Escape.Song));
        Assert.Equal(new EscapeTitle("The Shadow", new DateTimeOffset(2026, 1, 14, 20, 0, 0, TimeSpan.FromHours(-5))), Assert.Single(now.Escape.Titles!));
    }

    [Fact]
    public async Task ReadsBothSchedules()
    {
        // Two replies, served in turn to the schedule call and then the Escape schedule call.
        var server = new FakeServer($$"""
            {"timezone":"America/New_York","shows":[{"id":3,"title":"Spores","kind":"live","presenter":{{Presenter}},"guest_host":false,"details":"<p>Hi</p>",
              "weekly":{"start":{"day":3,"time":"20:00"},"end":{"day":3,"time":"22:00"} },
              "next":{"start":"2026-01-14T20:00:00-05:00","end":"2026-01-14T22:00:00-05:00"},"replay":"https://mixcloud.example/spores/"}]}
            """, """
            {"timezone":"America/New_York","shows":[{"id":4,"title":"The Shadow","description":null,"page":null,"times":[{"day":0,"time":"19:30"}]}]}
            """);
        var client = new SytaNexClient(server.Client());

        var show = Assert.Single((await client.GetScheduleAsync()).Shows);
        var escape = Assert.Single((await client.GetEscapeScheduleAsync()).Shows);

        Assert.Equal(["/api/v1/schedule", "/api/v1/escape-schedule"], server.Sent.Select(s => s.Request.RequestUri!.AbsolutePath));
        Assert.Equal((3, "Spores", "https://mixcloud.example/spores/"), (show.Id, show.Title, show.Replay));
        // Day 3 maps to Wednesday and "20:00" to a TimeOnly.
        Assert.Equal((DayOfWeek.Wednesday, new TimeOnly(20, 0)), (show.Weekly!.Start.DayOfWeek, show.Weekly.Start.TimeOfDay));
        // DateTimeOffset equality compares instants, so 22:00 at -5 equals 03:00 UTC the next day.
        Assert.Equal(new DateTimeOffset(2026, 1, 15, 3, 0, 0, TimeSpan.Zero), show.Next!.End);
        Assert.Equal((DayOfWeek.Sunday, new TimeOnly(19, 30)), (escape.Times[0].DayOfWeek, escape.Times[0].TimeOfDay));
    }

    [Theory]
    [InlineData(false, "/api/v1/mastodon")]
    [InlineData(true, "/api/v1/mastodon?automatic=1")]
    public async Task ReadsTheMastodonFeed(bool automatic, string asked)
    {
        var server = new FakeServer("""
            {"hashtag":"SytaNex","server":"https://social.example","posts":[{"id":"9","created_at":"2026-01-14T20:00:00Z",
              "account":{"acct":"robin","display_name":"Robin","url":"https://social.example/@robin"},"content":"<p>Hi</p>","url":"https://social.example/@robin/9","in_reply_to":true}]}
            """);

        var feed = await new SytaNexClient(server.Client()).GetMastodonAsync(automatic);

        // The automatic flag adds automatic=1; without it no query is sent.
        Assert.Equal(asked, server.Sent[0].Request.RequestUri!.PathAndQuery);
        var post = Assert.Single(feed.Posts);
        // Text is expected to be the content with its HTML flattened, and in_reply_to to be read
        // as a flag.
        Assert.Equal(("9", "robin", "Hi", true), (post.Id, post.Account.Acct, post.Text, post.InReplyTo));
    }

    [Fact]
    public async Task ReadsReplaysAndTheirTracks()
    {
        var server = new FakeServer($$"""
            {"replays":[{"id":7,"name":"Robin","page":"p","mastodon":"m","phone":null,"can_message":false,
              "replays":[{"show":3,"title":"Spores","aired":"2026-01-07T20:00:00-05:00","url":"https://mixcloud.example/spores/","audio":"https://a/spores.m4a"}]}]}
            """, """{"tracks":[{"at":0,"song":"Intro"},{"at":95,"song":"Caps"}]}""");
        var client = new SytaNexClient(server.Client());

        var replay = Assert.Single(Assert.Single(await client.GetReplaysAsync()).Replays!);
        // The replay address contains a space and '&' so the query escaping can be seen.
        var tracks = await client.GetReplayTracksAsync("https://mixcloud.example/spores & more/");

        Assert.Equal(new PresenterReplay(3, "Spores", new DateTimeOffset(2026, 1, 7, 20, 0, 0, TimeSpan.FromHours(-5)),
            "https://mixcloud.example/spores/", "https://a/spores.m4a"), replay);
        Assert.Equal([new ReplayTrack(0, "Intro"), new ReplayTrack(95, "Caps")], tracks);
        // The replays list is asked for with unscheduled=1.
        Assert.Equal("?unscheduled=1", server.Sent[0].Request.RequestUri!.Query);
        // The whole replay address is escaped into one query value, with the space as %20 and '&'
        // as %26.
        Assert.Equal("?replay=https%3A%2F%2Fmixcloud.example%2Fspores%20%26%20more%2F", server.Sent[1].Request.RequestUri!.Query);
    }

    [Fact]
    public async Task AnEmptyReplyThrows()
    {
        // A literal null body is expected to throw JsonException rather than return null.
        var client = new SytaNexClient(new FakeServer("null").Client());

        await Assert.ThrowsAsync<JsonException>(() => client.GetStationAsync());
    }

    [Theory]
    [InlineData("Hello", null, null, false)]
    [InlineData(null, "robin@example.com", "Windows app", true)]
    public async Task SendsOnlyTheGivenPartsOfAMessage(string? text, string? replyTo, string? about, bool audio)
    {
        var server = new FakeServer("""{"sent":true,"to":"Robin"}""");

        var result = await new SytaNexClient(server.Client()).SendMessageAsync(new ListenerMessage
        {
            To = "7", Name = "Sam", Text = text, ReplyTo = replyTo, About = about, Audio = audio ? [1, 2, 3] : null,
        });

        var (request, body) = server.Sent[0];
        Assert.Equal((HttpMethod.Post, "/api/v1/message"), (request.Method, request.RequestUri!.AbsolutePath));
        // Per-part Content-Type lines are removed so the name checks hold whether or not a part
        // carries one.
        var parts = body.Replace("\r\nContent-Type: text/plain; charset=utf-8", "");
        Assert.Contains("name=to\r\n\r\n7\r\n", parts);
        Assert.Contains("name=name\r\n\r\nSam\r\n", parts);
        // Parts left null must be absent from the body, not sent empty. Audio goes as a file part
        // named message.m4a.
        Assert.Equal(text is not null, body.Contains("name=text"));
        Assert.Equal(replyTo is not null, body.Contains("name=reply_to"));
        Assert.Equal(about is not null, body.Contains("name=about"));
        Assert.Equal(audio, body.Contains("name=audio; filename=message.m4a"));
        // The result carries the recipient's name from the reply and the 200 status.
        Assert.Equal(new MessageResult(true, "Robin", null, 200), result);
    }

    [Theory]
    [InlineData(HttpStatusCode.UnprocessableEntity, """{"sent":false,"error":"That's too long."}""", "That's too long.", 422)]
    [InlineData(HttpStatusCode.BadGateway, "<html>", "SytaNex couldn't be reached. Check your connection and try again.", 0)]
    [InlineData(null, null, "SytaNex couldn't be reached. Check your connection and try again.", 0)]
    public async Task AMessageThatIsntSentSaysWhy(HttpStatusCode? status, string? reply, string error, int code)
    {
        // The last row uses a server with no replies, so the request itself throws. A 422 with a
        // JSON error keeps the server's message and code. A 502 with non-JSON, like the
        // unreachable case, gives the generic message and code 0.
        var server = status is { } refused ? new FakeServer([(refused, reply!)]) : new FakeServer();

        var result = await new SytaNexClient(server.Client()).SendMessageAsync(new ListenerMessage { Name = "Sam", Text = "Hi" });

        // A failed send is expected to have no recipient.
        Assert.Equal(new MessageResult(false, null!, error, code), result);
    }

    [Fact]
    public async Task SendsAProblemReportAsJson()
    {
        var server = new FakeServer("{}");

        await new SytaNexClient(server.Client()).SendReportAsync(new ProblemReport("1.2.0", "Windows 11", "It stopped", "Stack"));
        // This server has no replies, so the request fails. The call must not throw, or the test
        // fails.
        await new SytaNexClient(new FakeServer().Client()).SendReportAsync(new ProblemReport("1.2.0", "Windows 11", "Again", ""));

        var (request, body) = server.Sent[0];
        Assert.Equal((HttpMethod.Post, "/api/v1/report", "application/json"),
            (request.Method, request.RequestUri!.AbsolutePath, request.Content!.Headers.ContentType!.MediaType));
        // The property names are lower-case in the body. Only the first report's body is
        // inspected.
        Assert.Equal("""{"version":"1.2.0","device":"Windows 11","message":"It stopped","detail":"Stack"}""", body);
    }

    [Theory]
    [InlineData(true, "token=abc%3D&on=1")]
    [InlineData(false, "token=abc%3D&on=0")]
    public async Task SetsPush(bool on, string form)
    {
        var server = new FakeServer("{}");

        // The token's '=' is escaped as %3D and on is sent as 1 or 0. Success returns true.
        Assert.True(await new SytaNexClient(server.Client()).SetPushAsync("abc=", on));
        Assert.Equal(("/api/v1/push", form), (server.Sent[0].Request.RequestUri!.AbsolutePath, server.Sent[0].Body));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task PushThatFailsGivesFalse(bool reachable)
    {
        // A 500 reply and an unreachable server are both expected to give false rather than throw.
        var server = reachable ? new FakeServer([(HttpStatusCode.InternalServerError, "{}")]) : new FakeServer();

        Assert.False(await new SytaNexClient(server.Client()).SetPushAsync("abc", true));
    }

    [Theory]
    [InlineData(false, "https://site.example/api/v1/calendar/3", "https://site.example/api/v1/escape-calendar/4/1")]
    [InlineData(true, "https://site.example/api/v1/calendar/3?repeat=weekly", "https://site.example/api/v1/escape-calendar/4/1?repeat=weekly")]
    public void GivesCalendarAddresses(bool weekly, string show, string escape)
    {
        // The server has no replies, which fits addresses being built from the base address
        // without any request.
        var client = new SytaNexClient(new FakeServer().Client("https://site.example/"));

        Assert.Equal(show, client.CalendarAddress(3, weekly).ToString());
        // The Escape address carries the show id and then the weekly-time index. The weekly flag
        // adds repeat=weekly to both addresses.
        Assert.Equal(escape, client.EscapeCalendarAddress(4, 1, weekly).ToString());
    }
}
