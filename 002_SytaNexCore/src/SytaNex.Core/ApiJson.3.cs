using System.Text.Json.Serialization;

namespace SytaNex;

// ----- API response records -----
//
// Every wire shape the API emits is declared here. Records mirror the JSON
// shape *exactly* (snake_case via [JsonPropertyName] or the context's
// SnakeCaseLower naming policy).
//
// Display-computed fields (e.g. ER-round % inside NowPlayingData) are
// composed by NowPlayingBuilder in the API endpoint or fetcher; they
// aren't projections from our own DB, but they're still typed records so
// neither Core nor the discord bots deal with raw `Dictionary`s.

public record DataError(string Error);
public record HealthResponse(bool Ollama, string Model);

[JsonConverter(typeof(StationJsonConverter))]
public abstract record Station;

public sealed record HostedStation(
    [property: JsonPropertyName("song")] string? Song,
    [property: JsonPropertyName("time_remaining")] string? TimeRemaining,
    [property: JsonPropertyName("at_hour_mark")] bool AtHourMark,
    [property: JsonPropertyName("banner_url")] string? BannerUrl,
    [property: JsonPropertyName("mastodon_url")] string? MastodonUrl,
    [property: JsonPropertyName("next_show")] string? NextShow,
    [property: JsonPropertyName("next_playtime")] string? NextPlaytime,
    [property: JsonPropertyName("next_countdown")] string? NextCountdown
) : Station;

public sealed record RotationStation(
    [property: JsonPropertyName("song")] string? Song,
    [property: JsonPropertyName("rotation_type")] RotationType RotationType,
    [property: JsonPropertyName("in_fun_budget")] bool InFunBudget,
    [property: JsonPropertyName("banner_url")] string? BannerUrl,
    [property: JsonPropertyName("mastodon_url")] string? MastodonUrl,
    [property: JsonPropertyName("next_slot")] NextSlot? NextSlot,
    [property: JsonPropertyName("fun_budget")] FunBudget? FunBudget
) : Station;

[JsonConverter(typeof(PresenterJsonConverter))]
public abstract record Presenter
{
    public abstract string FormatName();
}

public sealed record FunnyPresenter(
    [property: JsonPropertyName("funnypresenter_id")] int Id,
    [property: JsonPropertyName("name")] string Name) : Presenter
{
    public override string FormatName() => $"funny · {Name}";
}

public sealed record AiPresenter(
    [property: JsonPropertyName("ai_personality_id")] int Id,
    [property: JsonPropertyName("name")] string Name) : Presenter
{
    public override string FormatName() => $"AI · {Name}";
}

public sealed record WeeklySlot(
    [property: JsonPropertyName("day_of_week")] int DayOfWeek,
    [property: JsonPropertyName("start_local")] string StartLocal,
    [property: JsonPropertyName("end_local")] string EndLocal);

public sealed record NextSlot(
    [property: JsonPropertyName("at")] string At,
    [property: JsonPropertyName("ends_at")] string EndsAt);

public sealed record NowPlaying(
    // Wire field is `kind`; ShowKind accepts that name on deserialize and
    // emits it on serialize so v2 bot consumers see the expected field.
    [property: JsonPropertyName("kind"), JsonConverter(typeof(ShowKindJsonConverter))] ShowKind Kind,
    [property: JsonPropertyName("fun_guys")] FunGuysState? FunGuys,
    [property: JsonPropertyName("station")] Station Station,
    [property: JsonPropertyName("valid_till")] string? ValidTill
);

public sealed record FunGuysState(
    [property: JsonPropertyName("chaos_level")] ChaosLevel Level,
    [property: JsonPropertyName("guys")] IReadOnlyList<FunGuy> Guys
);

public sealed record FunGuy(
    [property: JsonPropertyName("funnyguy_id")] int Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("status")] FunGuyStatus Status,
    [property: JsonPropertyName("final_power_level")] int PowerLevel,
    [property: JsonPropertyName("banner_url")] string? BannerUrl,
    [property: JsonPropertyName("mastodon_url")] string? MastodonUrl
);

public sealed record ScheduledShow(
    [property: JsonPropertyName("moderation_id")] int ModerationId,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("truncated_description")] string? TruncatedDescription,
    [property: JsonPropertyName("presenter")] Presenter Presenter,
    [property: JsonPropertyName("repeat")] bool Repeat,
    [property: JsonPropertyName("repeat_of")] string? RepeatOf,
    [property: JsonPropertyName("weekly_slot")] WeeklySlot WeeklySlot,
    [property: JsonPropertyName("next_slot")] NextSlot NextSlot,
    [property: JsonPropertyName("banner_url")] string BannerUrl,
    [property: JsonPropertyName("mastodon_url")] string? MastodonUrl
);

public sealed record Schedule(
    string Timezone,
    IReadOnlyList<ScheduledShow> Shows);

public sealed record EscapeSchedule(
    [property: JsonPropertyName("truncated_description")] string? TruncatedDescription,
    [property: JsonPropertyName("repeat")] bool Repeat,
    [property: JsonPropertyName("weekly_slot")] WeeklySlot WeeklySlot,
    [property: JsonPropertyName("next_slot")] NextSlot NextSlot,
    [property: JsonPropertyName("banner_url")] string BannerUrl
);

// /api/funguys: always HTTP 200, status carries seven-level signal,
// Guys is sorted severity-descending by the server (critical → spike);
// clients can render verbatim without re-sorting.
public sealed record FunGuysReply(
    [property: JsonPropertyName("status")] FunGuysReplyStatus Status,
    [property: JsonPropertyName("active_count")] int ActiveCount,
    [property: JsonPropertyName("chaos_level")] ChaosLevel? ChaosLevel,
    [property: JsonPropertyName("guys")] IReadOnlyList<FunGuy> Guys
);

public sealed record ReplaysReply(
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("replays")] IReadOnlyList<ReplayEntry> Replays
);

public sealed record ReplayTracksReply(
    IReadOnlyList<ReplayTrack> Tracks
);

public sealed record ReplayTrack(
    int At,
    string Song
);

public sealed record MastodonFeed(
    [property: JsonPropertyName("account")] string Account,
    [property: JsonPropertyName("statuses")] IReadOnlyList<MastodonStatus> Statuses,
    [property: JsonPropertyName("cached_at")] string CachedAt
);

public sealed record HelpPage(
    [property: JsonPropertyName("bot_version")] string BotVersion,
    [property: JsonPropertyName("tagline")] string Tagline,
    [property: JsonPropertyName("command_groups")] IReadOnlyList<CommandGroup> CommandGroups,
    [property: JsonPropertyName("links")] IReadOnlyList<HelpLink> Links
);

public sealed record WelcomePage(
    [property: JsonPropertyName("bot_version")] string BotVersion,
    [property: JsonPropertyName("tagline")] string Tagline,
    [property: JsonPropertyName("welcome_body")] string WelcomeBody,
    [property: JsonPropertyName("tips_header")] string TipsHeader,
    [property: JsonPropertyName("tips")] IReadOnlyList<WelcomeTip> Tips,
    [property: JsonPropertyName("links")] IReadOnlyList<HelpLink> Links
);

public sealed record MessageReply(
    [property: JsonPropertyName("message")] string Message
);

public sealed record ProblemReport(
    [property: JsonPropertyName("error")] string Error,
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("problems")] IReadOnlyList<string> Problems
);

public sealed record BlogPost(
    [property: JsonPropertyName("id")] int Id,
    [property: JsonPropertyName("created_at")] string CreatedAt,
    [property: JsonPropertyName("is_published")] bool IsPublished,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("subtitle")] string? Subtitle,
    [property: JsonPropertyName("text")] string Text,
    [property: JsonPropertyName("banner_url")] string? BannerUrl
);

// Single source-generated context combining every record above.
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
