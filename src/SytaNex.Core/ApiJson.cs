using System.Text.Json;
using System.Text.Json.Serialization;
using SytaNex;

namespace SytaNex
{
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
}
