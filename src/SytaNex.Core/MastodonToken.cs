/*
 * Holds a single access token string and no other fields.
 */
namespace SytaNex;

internal sealed record MastodonToken(string AccessToken);
