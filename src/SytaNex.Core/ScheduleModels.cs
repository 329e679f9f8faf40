namespace SytaNex;

/// <summary>The weekly schedule payload.</summary>
public sealed record Schedule(string Timezone, IReadOnlyList<ScheduledShow> Shows);

/// <summary>One programme in the weekly schedule.</summary>
/// <param name="Replay">The replay page, or null when the show has no replay.</param>
/// <param name="ReplayAudio">Direct audio for <see cref="Replay"/>, when known.</param>
public sealed record ScheduledShow(
    int Id,
    string Title,
    string Kind,
    Presenter Presenter,
    bool GuestHost,
    string? Details,
    WeeklySlot? Weekly,
    NextSlot? Next,
    string? Replay = null,
    string? ReplayAudio = null);

/// <summary>The one-off Escape specials.</summary>
public sealed record EscapeSchedule(string Timezone, IReadOnlyList<EscapeShow> Shows);

/// <summary>One dated Escape special.</summary>
public sealed record EscapeShow(int Id, string Title, string? Description, string? Page, IReadOnlyList<WeeklyTime> Times);

/// <summary>Social posts for a show.</summary>
public sealed record MastodonFeed(string? Hashtag, string? Server, IReadOnlyList<MastodonPost> Posts);

/// <summary>A page of station help text.</summary>
public sealed record HelpPage(IReadOnlyList<HelpBlock> Blocks, DateTimeOffset? Changed = null);
