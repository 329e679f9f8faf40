using System;
using System.Text.Json.Serialization;

namespace SytaNex;

/// <summary>
/// One post on the Garden. <see cref="Text"/> is <see cref="Content"/> with the HTML
/// Mastodon renders it in flattened to plain lines.
/// </summary>
public sealed record MastodonPost(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("created_at")] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("account")] MastodonAccount Account,
    [property: JsonPropertyName("content")] string Content,
    [property: JsonPropertyName("url")] string? Url,
    [property: JsonPropertyName("in_reply_to")] bool InReplyTo = false,
    [property: JsonPropertyName("why")] string? Why = null)
{
    /// <summary>
    /// Recomputed from Content on every read and kept out of the JSON, so serialized posts carry
    /// only the HTML as Mastodon sent it.
    /// </summary>
    [JsonIgnore]
    public string Text => Mastodon.PlainText(Content);
}
