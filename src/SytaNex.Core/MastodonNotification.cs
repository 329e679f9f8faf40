/*
 * Carries a notification's id and type, with a post that may be absent.
 */
namespace SytaNex;

internal sealed record MastodonNotification(string Id, string Type, MastodonPost? Status);
