/*
 * Exercises Mastodon's static helpers. They read the station's hashtag timeline page by page
 * through a filter, recognise the server's own automatic accounts, add or drop the hashtag in a
 * post's text, turn posts and names into text to be read on air, flatten HTML, and work out
 * server, profile and handle addresses. Post builds the smallest status JSON the readers accept,
 * and Account the smallest account, so each test varies only the fields it checks.
 */
namespace SytaNex.Tests;

public class MastodonTests
{
    static readonly MastodonInfo Station = new("https://social.example/", "Syta Nex");

    static string Post(string id, string content, string acct = "robin") =>
        $$"""{"id":"{{id}}","created_at":"2026-01-14T20:00:00Z","account":{"acct":"{{acct}}","display_name":"","url":"u"},"content":"{{content}}","url":null}""";

    static MastodonAccount Account(string acct, string name = "") => new(acct, name, "u");

    [Fact]
    public async Task ReadsAPageOfTheHashtag()
    {
        var server = new FakeServer($"[{Post("2", "Hi")},{Post("1", "Yo")}]");

        var posts = await Mastodon.GetTagAsync(server.Client(), Station);

        Assert.Equal(["2", "1"], posts.Select(p => p.Id));
        // The tag's space is escaped as %20, and a single unfiltered read asks for 30 posts.
        Assert.Equal("https://social.example/api/v1/timelines/tag/Syta%20Nex?limit=30", server.Sent[0].Request.RequestUri!.AbsoluteUri);
    }

    [Theory]
    [InlineData(2, 2, new[] { "a", "c" })]
    [InlineData(5, 3, new[] { "a", "c", "d" })]
    public async Task PagesBackUntilEnoughPostsAreKept(int wanted, int pages, string[] kept)
    {
        // The first page keeps one post and drops one, the second keeps two, and the third is
        // empty. Wanting 2 stops after two pages with a and c, trimming d. Wanting 5 reaches the
        // empty page and returns the three found. Paging on asks for 40 posts with max_id set to
        // the previous page's last post, b, even though the filter dropped it.
        var server = new FakeServer($"[{Post("a", "keep")},{Post("b", "drop")}]", $"[{Post("c", "keep")},{Post("d", "keep")}]", "[]");

        var posts = await Mastodon.GetTagAsync(server.Client(), Station, p => p.Content == "keep", wanted);

        Assert.Equal(kept, posts.Select(p => p.Id));
        Assert.Equal(pages, server.Sent.Count);
        Assert.Equal("?limit=40&max_id=b", server.Sent[1].Request.RequestUri!.Query);
    }

    [Theory]
    [InlineData("announcements", true)]
    [InlineData("Escape@Social.Example", true)]
    [InlineData("announcements@other.example", false)]
    [InlineData("robin", false)]
    public void KnowsTheServersOwnAutomaticPosts(string acct, bool automatic)
    {
        var post = new MastodonPost("1", DateTimeOffset.UnixEpoch, Account(acct), "", null);

        // A bare "announcements" counts as automatic, as does Escape on the station's server in
        // any letter case. The same name on another server, or an ordinary local account, does
        // not.
        Assert.Equal(automatic, Mastodon.IsAutomatic(post, Station));
    }

    [Theory]
    [InlineData(" Great show ", "Great show #SytaNex")]
    [InlineData("Great #sytanex show", "Great #sytanex show")]
    [InlineData("Great #SytaNexFans", "Great #SytaNexFans #SytaNex")]
    public void AddsTheHashtagOnce(string text, string posted) => Assert.Equal(posted, Mastodon.WithHashtag(text, "SytaNex"));

    [Theory]
    [InlineData("Great show #sytanex #radio", "Great show #radio")]
    [InlineData("Love #SytaNex today", "Love SytaNex today")]
    public void DropsTheHashtag(string text, string shown) => Assert.Equal(shown, Mastodon.WithoutHashtag(text, "SytaNex"));

    [Theory]
    [InlineData("@robin@social.example @kim Great show :blobcat: https://x.example/y #SytaNex #radio", "Great show")]
    [InlineData("Thanks @robin@social.example for the #music !", "Thanks robin for the music!")]
    public void ReadsAPostOnAir(string text, string said) => Assert.Equal(said, Mastodon.OnAirText(text));

    [Theory]
    [InlineData("Robin 🍄 :blobcat: |", "robin@other.example", "Robin")]
    [InlineData("🍄\u200D✨", "robin@other.example", "robin")]
    public void NamesAnAccountOnAir(string displayName, string acct, string said) =>
        Assert.Equal(said, Mastodon.OnAirName(Account(acct, displayName)));

    [Fact]
    public void FlattensHtml() =>
        Assert.Equal("One\nTwo\n\nThree & four", Mastodon.PlainText("<p>One<br />Two</p> <p class=\"x\">Three &amp; <b>four</b></p>"));

    [Theory]
    [InlineData("Social.Example", "https://social.example/")]
    [InlineData(" https://social.example/about ", "https://social.example/")]
    [InlineData("@robin@social.example", "https://social.example/")]
    [InlineData("social", null)]
    [InlineData("not a server.example", null)]
    [InlineData(null, null)]
    public void FindsTheServerAddress(string? typed, string? address) =>
        Assert.Equal(address, Mastodon.ServerAddress(typed)?.ToString());

    [Theory]
    [InlineData("@robin@social.example", "https://social.example/@robin")]
    [InlineData("robin", null)]
    [InlineData("@@social.example", null)]
    public void FindsTheProfileAddress(string handle, string? address) =>
        Assert.Equal(address, Mastodon.ProfileAddress(handle)?.ToString());

    [Theory]
    [InlineData("robin", "@robin@social.example")]
    [InlineData("robin@other.example", "@robin@other.example")]
    public void GivesTheHandle(string acct, string handle) =>
        Assert.Equal(handle, Mastodon.Handle(Account(acct), "https://social.example/"));
}
