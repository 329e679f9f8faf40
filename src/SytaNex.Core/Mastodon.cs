using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace SytaNex;

public static partial class Mastodon
{
	public static Task<IReadOnlyList<MastodonPost>> GetTagAsync(
		HttpClient http, MastodonInfo mastodon, int limit = 30, CancellationToken ct = default)
		=> GetTagPageAsync(http, mastodon, limit, before: null, ct);

	/// <summary>
	/// Pages back through the tag timeline until enough posts pass <paramref name="keep"/>
	/// or <paramref name="maxPages"/> pages have been read.
	/// </summary>
	public static async Task<IReadOnlyList<MastodonPost>> GetTagAsync(
		HttpClient http, MastodonInfo mastodon, Func<MastodonPost, bool> keep,
		int wanted = 20, int maxPages = 10, CancellationToken ct = default)
	{
		var kept = new List<MastodonPost>();
		string? before = null;
		for (var page = 0; page < maxPages && kept.Count < wanted; page++)
		{
			var batch = await GetTagPageAsync(http, mastodon, 40, before, ct);
			// An empty page means the timeline is exhausted; without this break, the same request
			// would repeat until maxPages.
			if (batch.Count == 0)
				break;
			kept.AddRange(batch.Where(keep));
			// Page from the oldest post fetched, not the oldest kept, so rejected posts are never
			// fetched again.
			before = batch[^1].Id;
		}
		// A single page can push the count past wanted.
		return kept.Take(wanted).ToList();
	}

	static async Task<IReadOnlyList<MastodonPost>> GetTagPageAsync(
		HttpClient http, MastodonInfo mastodon, int limit, string? before, CancellationToken ct)
	{
		var url = $"{mastodon.Server.TrimEnd('/')}/api/v1/timelines/tag/{Uri.EscapeDataString(mastodon.Hashtag)}?limit={limit}"
			+ (before is null ? "" : "&max_id=" + Uri.EscapeDataString(before));
		var posts = await http.GetFromJsonAsync(url, MastodonJson.Default.IReadOnlyListMastodonPost, ct);
		// A null JSON body counts as an empty page, which also ends paging.
		return posts ?? [];
	}

	// Announcement bots on the server's own host are not members and are skipped.
	public static bool IsAutomatic(MastodonPost post, MastodonInfo mastodon)
	{
		var acct = post.Account.Acct.ToLowerInvariant();
		var host = "@" + new Uri(mastodon.Server).Host.ToLowerInvariant();
		if (acct.EndsWith(host)) acct = acct[..^host.Length];
		return acct is "announcements" or "escape";
	}

	/// <summary>
	/// (?!\w) keeps "#radio" from matching inside "#radioshow".
	/// </summary>
	public static string WithHashtag(string text, string hashtag)
		=> Regex.IsMatch(text, "#" + Regex.Escape(hashtag) + "(?!\\w)", RegexOptions.IgnoreCase) ? text.Trim()
			: $"{text.Trim()} #{hashtag}";

	public static string Handle(MastodonAccount account, string server)
		=> "@" + (account.Acct.Contains('@') ? account.Acct : $"{account.Acct}@{new Uri(server).Host}");

	/// <summary>https://host/ from whatever form a member typed: a bare host, a URL, or @user@host.</summary>
	public static Uri? ServerAddress(string? server)
	{
		var host = server?.Trim() ?? "";
		if (host.Contains("://"))
		{
			host = Uri.TryCreate(host, UriKind.Absolute, out var uri) ? uri.Host : "";
		}
		else if (host.Contains('@'))
		{
			host = host[(host.LastIndexOf('@') + 1)..];
		}
		host = host.Trim('/').ToLowerInvariant();
		// The dot check rejects single-label hosts such as "localhost".
		return host.Contains('.') && Uri.CheckHostName(host) == UriHostNameType.Dns
			? new Uri($"https://{host}/") : null;
	}

	public static Uri? ProfileAddress(string? handle)
	{
		var parts = handle?.TrimStart('@').Split('@');
		// Exactly one @ after the leading ones, with both sides non-empty.
		return parts?.Length == 2 && parts[0] is { Length: > 0 } name && parts[1] is { Length: > 0 } host
			? new Uri($"https://{host}/@{name}") : null;
	}

	/// <summary>
	/// Drops the hashtag where it stands among trailing tags, and turns any other
	/// occurrence of it into the plain word.
	/// </summary>
	public static string WithoutHashtag(string text, string hashtag)
	{
		var tag = "#" + Regex.Escape(hashtag) + "(?!\\w)";
		// The tag is dropped only when nothing but other hashtags follows it to the end.
		text = Regex.Replace(text, "\\s*" + tag + "(?=(?:\\s+#\\w+)*\\s*$)", "", RegexOptions.IgnoreCase);
		return Regex.Replace(text, "#(" + Regex.Escape(hashtag) + ")(?!\\w)", "$1", RegexOptions.IgnoreCase).Trim();
	}

	/// <summary>Plain text for the on-air speech: no emoji, no handles, no URLs, no hashtag noise.</summary>
	public static string OnAirText(string text)
	{
		// Links go first so their @ and # are not read as mentions or tags.
		text = Link().Replace(text, " ");
		text = CustomEmoji().Replace(text, " ");
		// The anchored leading and trailing patterns below rely on whitespace being collapsed
		// first.
		text = Regex.Replace(text, "\\s+", " ").Trim();
		text = LeadingMentions().Replace(text, "");
		// Trailing tags and mentions must go before Mention() strips the @ that identifies them.
		text = TrailingTagsAndMentions().Replace(text, "");
		text = Mention().Replace(text, "$1");
		text = Regex.Replace(text, "#(\\w+)", "$1");
		// Removals can leave a space before punctuation.
		text = Regex.Replace(text, "\\s+([,.!?;:])", "$1");
		return text.Trim([' ', ',', ':', ';', '-']);
	}

	/// <summary>Display names carry custom emoji codes and emoji; on air they stay out.</summary>
	public static string OnAirName(MastodonAccount account)
	{
		var name = CustomEmoji().Replace(account.DisplayName ?? "", " ");
		name = new string(
			name.Where(c => !char.IsSurrogate(c)
				&& char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.OtherSymbol
				&& c is not ('\u200D' or '\uFE0F')) // zero-width join / variation selectors left stranded by removed emoji
			.ToArray());
		name = Regex.Replace(name, "\\s+", " ").Trim([' ', '|', '-', ',']);
		return name.Length > 0 ? name : account.Acct.Split('@')[0];
	}

	[GeneratedRegex("https?://\\S+", RegexOptions.IgnoreCase)] private static partial Regex Link();
	[GeneratedRegex(":[A-Za-z0-9_]{2,}:")] private static partial Regex CustomEmoji();
	[GeneratedRegex(@"^(?:@[\w.-]+(?:@[\w.-]+\.\w+)?[\s,]*)+")] private static partial Regex LeadingMentions();
	[GeneratedRegex(@"(?:\s*(?:#\w+|@[\w.-]+(?:@[\w.-]+\.\w+)?))+\s*$")] private static partial Regex TrailingTagsAndMentions();
	[GeneratedRegex(@"@([\w.-]+?)(?:@[\w.-]+\.\w+)?(?![\w@])")] private static partial Regex Mention();

	public static string PlainText(string html)
	{
		var text = LineBreak().Replace(html, "\n");
		text = Paragraph().Replace(text, "\n\n");
		// Entities are decoded last, so an encoded "&lt;" is never stripped as a tag.
		text = Tag().Replace(text, "");
		return WebUtility.HtmlDecode(text).Trim();
	}

	[GeneratedRegex(@"<br\s*/?>", RegexOptions.IgnoreCase)] private static partial Regex LineBreak();
	[GeneratedRegex(@"</p>\s*<p[^>]*>", RegexOptions.IgnoreCase)] private static partial Regex Paragraph();
	[GeneratedRegex(@"<[^>]+>")] private static partial Regex Tag();
}
