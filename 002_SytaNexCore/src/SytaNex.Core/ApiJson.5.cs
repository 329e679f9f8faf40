using System.Text.Json.Serialization;

namespace SytaNex;

/// <summary>
/// JSON source generation for the contract models: reflection-free (de)serialization
/// that also runs under NativeAOT / <c>dotnet publish -p:PublishAot=true</c>, where
/// reflection-based STJ trimming breaks at runtime. The default options use snake_case
/// names (a property's <c>[JsonPropertyName]</c> wins where present) and case-insensitive reads.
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
internal sealed partial class ApiJson : JsonSerializerContext;
