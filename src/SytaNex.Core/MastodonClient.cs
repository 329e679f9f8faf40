using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace SytaNex;

/// <summary>
/// Just enough of Mastodon's HTTP API to publish a post, find one, and sign in —
/// no client library, it's a handful of <c>POST</c>s. Sign-in uses OAuth 2.0
/// against the person's own server.
/// </summary>
public sealed class MastodonClient
{
    private readonly HttpClient http;

    /// <summary>What we ask for: read, post, favourite and report; nothing about lists, follows or mutes.</summary>
    public const string Scopes = "read:accounts read:search write:statuses write:favourites write:reports";

    public MastodonClient(HttpClient http)
    {
        this.http = http;
    }

    /// <summary>
    /// Registers us with a Mastodon server so someone can sign in there.
    /// </summary>
    public Task<MastodonSignIn> RegisterAsync(Uri server, string redirectUri, CancellationToken ct = default)
        => RegisterAsync(server, redirectUri, "SytaNex", Scopes, ct);

    /// <summary>Register with a chosen client name and scopes.</summary>
    public async Task<MastodonSignIn> RegisterAsync(
        Uri server, string redirectUri, string clientName, string scopes,
        CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await http.PostAsync(
            new Uri(server, "api/v1/apps"),
            Form(("client_name", clientName), ("redirect_uris", redirectUri),
                 ("scopes", scopes), ("website", "https://sytanex.example")), ct);

        MastodonApp app = await ReadAsync(reply, MastodonJson.Default.MastodonApp, ct);

        return new MastodonSignIn(server.ToString(), app.ClientId, app.ClientSecret,
            redirectUri, null, null, scopes == Scopes ? null : scopes);
    }

    /// <summary>Where to send the person so they can sign in and grant access.</summary>
    public static Uri AuthorizeAddress(MastodonSignIn signIn, string state)
        => new(new Uri(signIn.Server), "oauth/authorize?response_type=code" +
            "&client_id=" + Uri.EscapeDataString(signIn.ClientId) +
            "&redirect_uri=" + Uri.EscapeDataString(signIn.RedirectUri) +
            "&scope=" + Uri.EscapeDataString(signIn.Scopes ?? Scopes) +
            "&state=" + Uri.EscapeDataString(state));

    /// <summary>Trades the <c>?code=</c> from the redirect for a token, and who they are.</summary>
    /// <returns>The same sign-in, now with its token and handle.</returns>
    public async Task<MastodonSignIn> FinishSignInAsync(MastodonSignIn signIn, string code, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await http.PostAsync(
            new Uri(new Uri(signIn.Server), "oauth/token"),
            Form(("grant_type", "authorization_code"), ("code", code),
                 ("client_id", signIn.ClientId), ("client_secret", signIn.ClientSecret),
                 ("redirect_uri", signIn.RedirectUri), ("scope", signIn.Scopes ?? Scopes)), ct);

        MastodonToken token = await ReadAsync(reply, MastodonJson.Default.MastodonToken, ct);
        // The token goes in before verify_credentials because SendAsync sends it as the Bearer
        // header.
        MastodonSignIn signedIn = signIn with { Token = token.AccessToken };

        using HttpResponseMessage me = await SendAsync(signedIn, HttpMethod.Get,
            "api/v1/accounts/verify_credentials", null, ct);

        MastodonAccount account = await ReadAsync(me, MastodonJson.Default.MastodonAccount, ct);
        return signedIn with { Handle = "@" + account.Acct + "@" + new Uri(signIn.Server).Host };
    }

    /// <summary>Revokes the token. Best effort: if the server can't be reached, nothing more is done.</summary>
    public async Task SignOutAsync(MastodonSignIn signIn, CancellationToken ct = default)
    {
        // With no token there is nothing to revoke, and no request is made.
        if (signIn.Token is null) return;
        // Only HttpRequestException is swallowed, so cancellation still reaches the caller. The
        // reply's status is not checked, so a refused revoke also returns quietly.
        try
        {
            using HttpResponseMessage _ = await http.PostAsync(
                new Uri(new Uri(signIn.Server), "oauth/revoke"),
                Form(("client_id", signIn.ClientId), ("client_secret", signIn.ClientSecret), ("token", signIn.Token)), ct);
        }
        catch (HttpRequestException) { }
    }

    /// <summary>Posts a status. <paramref name="inReplyToId"/> threads it.</summary>
    public async Task<MastodonPost> PostAsync(
        MastodonSignIn signIn, string text, string? inReplyToId = null, CancellationToken ct = default)
    {
        // Every post is public. in_reply_to_id is added only to thread a reply; without it the
        // post starts a new thread.
        List<(string, string)> fields = [("status", text), ("visibility", "public")];
        if (inReplyToId is not null) fields.Add(("in_reply_to_id", inReplyToId));

        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Post,
            "api/v1/statuses", Form([.. fields]), ct);

        return await ReadAsync(reply, MastodonJson.Default.MastodonPost, ct);
    }

    /// <summary>
    /// Resolves a post by its URL. Mastodon's search maps the URL to the status;
    /// if nothing is found, this is <c>null</c>.
    /// </summary>
    public async Task<MastodonStatus?> FindAsync(
        MastodonSignIn signIn, string postAddress, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Get,
            "api/v2/search?type=statuses&resolve=true&limit=1&q=" + Uri.EscapeDataString(postAddress), null, ct);

        // resolve=true lets the server fetch a post it hasn't seen yet. With limit=1, only the
        // first match is used, and an empty Statuses list gives null.
        MastodonSearch found = await ReadAsync(reply, MastodonJson.Default.MastodonSearch, ct);
        return found.Statuses.FirstOrDefault();
    }

    /// <summary>
    /// Mentions of us since <paramref name="sinceId"/>. Only notifications of
    /// type mention that carry a status are returned.
    /// </summary>
    public async Task<IReadOnlyList<MastodonMention>> GetMentionsAsync(
        MastodonSignIn signIn, string? sinceId = null, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Get,
            "api/v1/notifications?types[]=mention&limit=40" +
            (sinceId is null ? "" : "&since_id=" + Uri.EscapeDataString(sinceId)), null, ct);

        // One call returns at most 40 mentions. With since_id, only mentions newer than that id
        // come back.
        IReadOnlyList<MastodonNotification> all = await ReadAsync(
            reply, MastodonJson.Default.IReadOnlyListMastodonNotification, ct);

        // The type filter is applied again here. Mentions without a status are dropped, so every
        // MastodonMention holds a status.
        return [.. all.Where(n => n.Type == "mention" && n.Status is not null)
            .Select(n => new MastodonMention(n.Id, n.Status!))];
    }

    /// <summary>Favourites a status — that is, a like.</summary>
    public async Task FavouriteAsync(MastodonSignIn signIn, MastodonStatus status, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Post,
            "api/v1/statuses/" + Uri.EscapeDataString(status.Id) + "/favourite", null, ct);
        // This and the other status actions throw on any non-success reply, and they read no body.
        reply.EnsureSuccessStatusCode();
    }

    /// <summary>Boosts a status — that is, repeats it to our own followers.</summary>
    public async Task BoostAsync(MastodonSignIn signIn, MastodonStatus status, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Post,
            "api/v1/statuses/" + Uri.EscapeDataString(status.Id) + "/reblog", null, ct);
        reply.EnsureSuccessStatusCode();
    }

    /// <summary>Undoes a like.</summary>
    public async Task UnfavouriteAsync(
        MastodonSignIn signIn, MastodonStatus status, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Post,
            "api/v1/statuses/" + Uri.EscapeDataString(status.Id) + "/unfavourite", null, ct);
        reply.EnsureSuccessStatusCode();
    }

    /// <summary>Undoes a boost.</summary>
    public async Task UnboostAsync(
        MastodonSignIn signIn, MastodonStatus status, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Post,
            "api/v1/statuses/" + Uri.EscapeDataString(status.Id) + "/unreblog", null, ct);
        reply.EnsureSuccessStatusCode();
    }

    /// <summary>A status by its id on the signed-in server.</summary>
    public async Task<MastodonStatus> GetStatusAsync(
        MastodonSignIn signIn, string id, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Get,
            "api/v1/statuses/" + Uri.EscapeDataString(id), null, ct);

        return await ReadAsync(reply, MastodonJson.Default.MastodonStatus, ct);
    }

    /// <summary>
    /// Reports a post to its instance's moderators, forwarding it to the
    /// author's instance too.
    /// </summary>
    public async Task ReportAsync(
        MastodonSignIn signIn, MastodonStatus status, string comment, CancellationToken ct = default)
    {
        using HttpResponseMessage reply = await SendAsync(signIn, HttpMethod.Post, "api/v1/reports",
            Form(("account_id", status.Account.Id ?? ""),
                 ("status_ids[]", status.Id),
                 ("comment", comment),
                 ("forward", "true")), ct);
        // An account with no id is sent as an empty account_id. forward=true asks the server to
        // pass the report on to the author's server.
        reply.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Every request carries the sign-in's token as a Bearer header. The path is relative and is
    /// resolved against the sign-in's server.
    /// </summary>
    private Task<HttpResponseMessage> SendAsync(
        MastodonSignIn signIn, HttpMethod method, string path, HttpContent? content, CancellationToken ct)
    {
        HttpRequestMessage request = new(method, new Uri(new Uri(signIn.Server), path))
        {
            Content = content,
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", signIn.Token);
        return http.SendAsync(request, ct);
    }

    /// <summary>
    /// A list of pairs is used rather than a dictionary, so a key such as status_ids[] may repeat.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string Key, string Value)[] fields)
        => new(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));

    private static async Task<T> ReadAsync<T>(
        HttpResponseMessage reply, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> type,
        CancellationToken ct)
    {
        // The status is checked before reading, so an error body is never parsed as T. A JSON null
        // body throws as well, so callers never get null.
        reply.EnsureSuccessStatusCode();
        return await reply.Content.ReadFromJsonAsync(type, ct)
               ?? throw new HttpRequestException("Mastodon's reply was empty.");
    }
}
