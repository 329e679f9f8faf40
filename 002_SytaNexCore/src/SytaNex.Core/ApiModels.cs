using System.Text.Json;
using System.Text.Json.Serialization;

namespace SytaNex;

// --- help page ----------------------------------------------------------

/// <summary>One run of help text, optionally bold and optionally a link.</summary>
public sealed record HelpRun(string Text, bool Bold = false, string? Link = null);

/// <summary>
/// One help block of a given <c>type</c>, holding either its text runs or,
/// for a list, its <c>items</c> and whether they are <c>ordered</c>.
/// </summary>
public sealed record HelpBlock(string Type, IReadOnlyList<HelpRun>? Text = null,
    bool Ordered = false, IReadOnlyList<IReadOnlyList<HelpRun>>? Items = null);

/// <summary>The help page: its blocks and when it last changed.</summary>
public sealed record HelpPage(IReadOnlyList<HelpBlock> Blocks, DateTimeOffset? Changed = null);

// --- source-generated serializers -----------------------------------------

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> for every type the API
/// serializes and parses.
/// </summary>
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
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
