using System.Text.Json.Serialization;

namespace SytaNex;

/// <summary>
/// What sending a message answers with: whether it was sent, who it went to, and the
/// error when it wasn't.
/// </summary>
sealed record MessageReply(
    [property: JsonPropertyName("sent")] bool Sent,
    [property: JsonPropertyName("to")] string To,
    [property: JsonPropertyName("error")] string? Error);
