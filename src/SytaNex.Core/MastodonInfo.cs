namespace SytaNex;

/// <summary>
/// Server and hashtag for one Mastodon instance.
/// </summary>
public sealed record MastodonInfo(string Server, string Hashtag);
