namespace SytaNex;

/// <summary>
/// A post mentioning the account, with the notification it came from.
/// </summary>
public sealed record MastodonMention(string NotificationId, MastodonPost Post);
