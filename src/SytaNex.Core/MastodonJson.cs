using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SytaNex;

[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(IReadOnlyList<MastodonPost>))]
[JsonSerializable(typeof(MastodonPost))]
[JsonSerializable(typeof(MastodonAccount))]
[JsonSerializable(typeof(MastodonSignIn))]
[JsonSerializable(typeof(MastodonApp))]
[JsonSerializable(typeof(MastodonToken))]
[JsonSerializable(typeof(MastodonSearch))]
[JsonSerializable(typeof(MastodonStatus))]
[JsonSerializable(typeof(IReadOnlyList<MastodonNotification>))]
internal sealed partial class MastodonJson : JsonSerializerContext
{
}
