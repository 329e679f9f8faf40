using System.Text.Json;

namespace SytaNex;

/// <summary>
/// The state of the connected Mastodon account, once signed in.
/// </summary>
public sealed record MastodonSignIn(
    string Server,
    string ClientId,
    string ClientSecret,
    string RedirectUri,
    string? Token = null,
    string? Handle = null,
    string? Scopes = null)
{
    /// <summary>
    /// Whether an access token is stored – the sign-in completed.
    /// </summary>
    public bool SignedIn => Token is not null;

    /// <summary>
    /// Written with the same generated context that FromJson reads back.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, MastodonJson.Default.MastodonSignIn);

    public static MastodonSignIn? FromJson(string? json)
    {
        // Null or blank input returns null, the same as being signed out.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            // A JSON literal null also deserializes to null.
            return JsonSerializer.Deserialize(json, MastodonJson.Default.MastodonSignIn);
        }
        catch (JsonException)
        {
            return null; // corrupt state file – behave as if signed out
        }
    }
}
