using System.Net;
using System.Text;

namespace SytaNex.Tests;

/// <summary>
/// Answers as the station's site or a Mastodon server would, each request with the next of the
/// test's own replies, and keeps what it was sent. With no replies left it can't be reached.
/// </summary>
sealed class FakeServer((HttpStatusCode Status, string Json)[] replies) : HttpMessageHandler
{
    public FakeServer(params string[] json) : this([.. json.Select(j => (HttpStatusCode.OK, j))]) { }

    public List<(HttpRequestMessage Request, string Body)> Sent { get; } = [];

    /// <summary>
    /// Without a site there is no BaseAddress, so requests must use full addresses.
    /// </summary>
    public HttpClient Client(string? site = null) => new(this) { BaseAddress = site is null ? null : new Uri(site) };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The body is read and kept before the check below, so a refused request is still
        // recorded.
        var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct);
        Sent.Add((request, body));
        // Replies are used in order. With three replies, a fourth request throws as if the server
        // were down.
        if (Sent.Count > replies.Length) throw new HttpRequestException("Connection refused");
        var (status, json) = replies[Sent.Count - 1];
        return new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
    }
}
