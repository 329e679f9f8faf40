namespace SytaNex;

/// <summary>
/// Registered Mastodon app credentials.
/// </summary>
internal sealed record MastodonApp(string ClientId, string ClientSecret);
