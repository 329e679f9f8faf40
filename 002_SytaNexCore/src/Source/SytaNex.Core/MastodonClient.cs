using System.Text.Json.Serialization;

namespace SytaNex;

/// <summary>
/// A post in the station's Mastodon timeline.
/// </summary>
/// <param name="Id">Post identifier.</param>
/// <param name="CreatedAt">When the post was created.</param>
/// <param name="Account">The account that authored the post.</param>
/// <param name="Content">Post content (HTML in the raw API response).</param>
/// <param name="Url">Public URL of the post.</param>
/// <param name="InReplyToPreviously">Whether the post is in reply to another post.</param>
/// <param name="Visibility">Post visibility (for example <c>"public"</c>).</param>
public record MastodonPost(
  [property: JsonPropertyName("id")] string Id,
  [property: JsonPropertyName("created_at")] DateTimeOffset CreatedAt,
  [property: JsonPropertyName("account")] MastodonAccount Account,
  [property: JsonPropertyName("content")] string Content,
  [property: JsonPropertyName("url")] string Url,
  [property: JsonPropertyName("in_reply_to_id"), JsonRequired] bool InReplyToPreviously,
  [property: JsonPropertyName("visibility")] string Visibility
);

/// <summary>
/// A Mastodon account (the author of a <see cref="MastodonPost"/>).
/// </summary>
/// <param name="Acct">Account handle (<c>user@server</c> or a local user name).</param>
/// <param name="DisplayName">Display name chosen by the account holder.</param>
/// <param name="Url">Profile URL.</param>
/// <param name="Id">Account identifier.</param>
public record MastodonAccount(
  string Acct,
  string DisplayName,
  string Url,
  string? Id = null
) {
  /// <summary>Name to show for the account: the display name, or the handle when no display name is set.</summary>
  public string Name => string.IsNullOrWhiteSpace(DisplayName) ? Acct : DisplayName;
}

/// <summary>
/// Posts for a Mastodon hashtag timeline.
/// </summary>
/// <param name="Hashtag">Hashtag name without the leading <c>#</c>.</param>
/// <param name="Server">Server host name the hashtag uses.</param>
/// <param name="Posts">Posts tagged with the hashtag, newest first.</param>
public record MastodonFeed(
  string Hashtag,
  string Server,
  IReadOnlyList<MastodonPost> Posts
);

/// <summary>
/// Mastodon server settings for a hashtag.
/// </summary>
/// <param name="Server">Server host name.</param>
/// <param name="Hashtag">Hashtag name without the leading <c>#</c>.</param>
public record MastodonInfo(
  string Server,
  string Hashtag
);
