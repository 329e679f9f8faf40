/*
 * Runs MastodonClient against FakeServer and checks the exact addresses, form bodies and Bearer
 * headers it sends, along with what it reads from the replies. The tests cover registering the
 * app, authorizing, finishing sign-in and signing out, posting, searching, acting on and reporting
 * statuses, and reading mentions. SignedIn is the complete sign-in most tests start from. Tests
 * that need a partial one derive it with a with-expression, so the server, client id, secret and
 * redirect stay the same throughout.
 */
using System.Net;

namespace SytaNex.Tests;

public class MastodonClientTests
{
    /// <summary>
    /// Its token and handle are what FinishesSigningIn must rebuild from the token reply and the
    /// verified account's acct plus the server's host.
    /// </summary>
    static readonly MastodonSignIn SignedIn = new("https://social.example/", "id", "secret", "http://127.0.0.1:5000/", "tok", "@sam@social.example");

    /// <summary>
    /// The account carries an id, and the favourited and reblogged flags differ, so the test can
    /// tell each field was read rather than left at its default.
    /// </summary>
    const string Status = """{"id":"42","account":{"acct":"robin@other.example","display_name":"Robin","url":"u","id":"77"},"favourited":false,"reblogged":true}""";

    [Theory]
    [InlineData(null)]
    [InlineData("read")]
    public async Task RegistersTheApp(string? scopes)
    {
        var server = new FakeServer("""{"client_id":"cid","client_secret":"csecret"}""");
        var client = new MastodonClient(server.Client());
        var social = new Uri("https://social.example/");

        var signIn = scopes is null
            ? await client.RegisterAsync(social, "http://127.0.0.1:5000/")
            : await client.RegisterAsync(social, "http://127.0.0.1:5000/", "SytaNex", scopes);

        Assert.Equal(new MastodonSignIn("https://social.example/", "cid", "csecret", "http://127.0.0.1:5000/", null, null, scopes), signIn);
        Assert.False(signIn.SignedIn);
        var (request, body) = server.Sent[0];
        Assert.Equal("https://social.example/api/v1/apps", request.RequestUri!.ToString());
        // Form bodies are expected to encode spaces as '+' and to percent-escape other reserved
        // characters. The scope list is therefore escaped with Uri.EscapeDataString and its %20
        // turned into '+' to match.
        Assert.Equal("client_name=SytaNex&redirect_uris=http%3A%2F%2F127.0.0.1%3A5000%2F&scopes="
            + Uri.EscapeDataString(scopes ?? MastodonClient.Scopes).Replace("%20", "+") + "&website=https%3A%2F%2Fsytanex.example", body);
    }

    [Fact]
    public void SendsThePersonToAuthorize()
    {
        var signIn = new MastodonSignIn("https://social.example/", "c id", "secret", "http://127.0.0.1:5000/");

        // In the authorize address, spaces stay %20, as the client id "c id" becoming c%20id
        // shows, unlike the '+' used in form bodies. The scope sent is the default list.
        Assert.Equal("https://social.example/oauth/authorize?response_type=code&client_id=c%20id&redirect_uri=http%3A%2F%2F127.0.0.1%3A5000%2F"
            + "&scope=read%3Aaccounts%20read%3Asearch%20write%3Astatuses%20write%3Afavourites%20write%3Areports&state=xyz",
            MastodonClient.AuthorizeAddress(signIn, "xyz").AbsoluteUri);
    }

    [Fact]
    public async Task FinishesSigningIn()
    {
        // Replies are served in order: the token exchange first, then verify_credentials, which
        // must already carry the new token as Bearer.
        var server = new FakeServer("""{"access_token":"tok"}""", """{"acct":"sam","display_name":"Sam","url":"https://social.example/@sam"}""");

        var signIn = await new MastodonClient(server.Client()).FinishSignInAsync(SignedIn with { Token = null, Handle = null }, "code1");

        Assert.Equal(SignedIn, signIn);
        Assert.Equal("https://social.example/oauth/token", server.Sent[0].Request.RequestUri!.ToString());
        // Only the start of the body is pinned; the rest, such as the redirect, is left open.
        Assert.StartsWith("grant_type=authorization_code&code=code1&client_id=id&client_secret=secret&", server.Sent[0].Body);
        Assert.Equal("https://social.example/api/v1/accounts/verify_credentials", server.Sent[1].Request.RequestUri!.ToString());
        Assert.Equal("Bearer tok", server.Sent[1].Request.Headers.Authorization!.ToString());
    }

    /// <summary>
    /// With no token there is nothing to revoke, so no request is expected, and the server's one
    /// reply goes unused.
    /// </summary>
    [Theory]
    [InlineData("tok", 1)]
    [InlineData(null, 0)]
    public async Task SignsOut(string? token, int requests)
    {
        var server = new FakeServer("{}");

        await new MastodonClient(server.Client()).SignOutAsync(SignedIn with { Token = token });

        Assert.Equal(requests, server.Sent.Count);
        if (token is not null)
            Assert.Equal(("https://social.example/oauth/revoke", "client_id=id&client_secret=secret&token=tok"),
                (server.Sent[0].Request.RequestUri!.ToString(), server.Sent[0].Body));
    }

    /// <summary>
    /// Null, empty, blank and truncated JSON are each expected to give null rather than throw. The
    /// round-trip line runs again for every row.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData(" ")]
    [InlineData("{\"server\":")]
    public void KeepsTheSignInAsJson(string? corrupt)
    {
        Assert.Equal(SignedIn, MastodonSignIn.FromJson(SignedIn.ToJson()));
        Assert.Null(MastodonSignIn.FromJson(corrupt));
    }

    /// <summary>
    /// The expected form escapes '#' as %23 and a space as '+'. in_reply_to_id is appended only
    /// when a reply id is given.
    /// </summary>
    [Theory]
    [InlineData(null, "status=Hello+%23SytaNex&visibility=public")]
    [InlineData("41", "status=Hello+%23SytaNex&visibility=public&in_reply_to_id=41")]
    public async Task Posts(string? replyTo, string form)
    {
        var server = new FakeServer("""{"id":"43","created_at":"2026-01-14T20:00:00Z","account":{"acct":"sam","display_name":"","url":"u"},"content":"<p>Hello</p>","url":"https://social.example/@sam/43"}""");

        var post = await new MastodonClient(server.Client()).PostAsync(SignedIn, "Hello #SytaNex", replyTo);

        Assert.Equal(("43", "sam"), (post.Id, post.Account.Name));
        var (request, body) = server.Sent[0];
        Assert.Equal((HttpMethod.Post, "https://social.example/api/v1/statuses", "Bearer tok", form),
            (request.Method, request.RequestUri!.ToString(), request.Headers.Authorization!.ToString(), body));
    }

    [Theory]
    [InlineData($"[{Status}]", "42")]
    [InlineData("[]", null)]
    public async Task FindsAPostOnTheServer(string statuses, string? found)
    {
        var server = new FakeServer($$"""{"statuses":{{statuses}} }""");

        // The search is expected to resolve remote posts, ask for one result and escape the whole
        // address into q. An empty statuses array gives null.
        var status = await new MastodonClient(server.Client()).FindAsync(SignedIn, "https://other.example/@robin/9");

        Assert.Equal(found, status?.Id);
        Assert.Equal("/api/v2/search?type=statuses&resolve=true&limit=1&q=https%3A%2F%2Fother.example%2F%40robin%2F9",
            server.Sent[0].Request.RequestUri!.PathAndQuery);
        if (status is not null)
            Assert.Equal(("77", false, true), (status.Account.Id, status.Favourited, status.Reblogged));
    }

    [Theory]
    [InlineData("favourite")]
    [InlineData("unfavourite")]
    [InlineData("reblog")]
    [InlineData("unreblog")]
    public async Task ActsOnAStatus(string action)
    {
        var server = new FakeServer("{}");
        var client = new MastodonClient(server.Client());
        // The id contains a slash, which must reach the path escaped as %2F so it stays one
        // segment.
        var status = new MastodonStatus("4/2", new MastodonAccount("robin", "Robin", "u", "77"));

        // reblog and unreblog map to the Boost and Unboost methods. The action string doubles as
        // the expected last path segment.
        await (action switch
        {
            "favourite" => client.FavouriteAsync(SignedIn, status),
            "unfavourite" => client.UnfavouriteAsync(SignedIn, status),
            "reblog" => client.BoostAsync(SignedIn, status),
            _ => client.UnboostAsync(SignedIn, status),
        });

        var request = server.Sent[0].Request;
        Assert.Equal((HttpMethod.Post, $"/api/v1/statuses/4%2F2/{action}", "Bearer tok"),
            (request.Method, request.RequestUri!.AbsolutePath, request.Headers.Authorization!.ToString()));
    }

    [Fact]
    public async Task ReportsAPost()
    {
        var server = new FakeServer("{}");
        var status = new MastodonStatus("42", new MastodonAccount("robin", "Robin", "u", "77"));

        await new MastodonClient(server.Client()).ReportAsync(SignedIn, status, "Spam & more");

        // account_id comes from the account's id. The brackets of status_ids[] and the '&' in the
        // comment are percent-escaped, and forward is always sent as true.
        Assert.Equal(("/api/v1/reports", "account_id=77&status_ids%5B%5D=42&comment=Spam+%26+more&forward=true"),
            (server.Sent[0].Request.RequestUri!.AbsolutePath, server.Sent[0].Body));
    }

    [Fact]
    public async Task KeepsOnlyMentionsWithAStatus()
    {
        // Of three notifications only the first is a mention with a status. The mention whose
        // status is null and the favourite are both expected to be dropped.
        var server = new FakeServer("""
            [{"id":"1","type":"mention","status":{"id":"9","created_at":"2026-01-14T20:00:00Z","account":{"acct":"robin","display_name":"Robin","url":"u"},"content":"Hi","url":null}},
             {"id":"2","type":"mention","status":null},
             {"id":"3","type":"favourite","status":{"id":"8","created_at":"2026-01-14T20:00:00Z","account":{"acct":"kim","display_name":"Kim","url":"u"},"content":"Yo","url":null}}]
            """);

        var mentions = await new MastodonClient(server.Client()).GetMentionsAsync(SignedIn, "0");

        var mention = Assert.Single(mentions);
        Assert.Equal(("1", "9"), (mention.NotificationId, mention.Post.Id));
        // The expected query leaves types[] unescaped, asks for 40 items and passes the since id
        // through unchanged.
        Assert.Equal("?types[]=mention&limit=40&since_id=0", server.Sent[0].Request.RequestUri!.Query);
    }

    [Theory]
    [InlineData("post")]
    [InlineData("boost")]
    public async Task AFailingStatusThrows(string call)
    {
        // A single 403 reply. Both posting and boosting are expected to throw HttpRequestException
        // rather than return.
        var client = new MastodonClient(new FakeServer([(HttpStatusCode.Forbidden, "{}")]).Client());
        var status = new MastodonStatus("42", new MastodonAccount("robin", "Robin", "u"));

        await Assert.ThrowsAsync<HttpRequestException>(() =>
            call == "post" ? client.PostAsync(SignedIn, "Hi") : client.BoostAsync(SignedIn, status));
    }
}
