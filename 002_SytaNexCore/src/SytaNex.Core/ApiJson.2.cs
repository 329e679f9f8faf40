using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace SytaNex;

/// <summary>
/// Source-generated JSON serializer context for the consumer API types. Using
/// this lets the trimmer remove the (unused) reflection-based serializer for
/// those graphs.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(Station))]
[JsonSerializable(typeof(NowPlaying))]
[JsonSerializable(typeof(Schedule))]
[JsonSerializable(typeof(EscapeSchedule))]
[JsonSerializable(typeof(FunGuysReply))]
[JsonSerializable(typeof(ReplaysReply))]
[JsonSerializable(typeof(ReplayTracksReply))]
[JsonSerializable(typeof(MastodonFeed))]
[JsonSerializable(typeof(HelpPage))]
[JsonSerializable(typeof(WelcomePage))]
[JsonSerializable(typeof(MessageReply))]
[JsonSerializable(typeof(ProblemReport))]
[JsonSerializable(typeof(BlogPost))]
internal sealed partial class ApiJson : JsonSerializerContext
{
}
