using System.Text.Json.Serialization;

namespace SytaNex;

/// <summary>A weekly show slot as seen in the grid. `begins_at`/`ends_at` are the weekly grid slot in naive UTC minutes; the on-air instance's start and end are absolute.</summary>
/// <param name="Title">On-air title snapshot, or the recurrence title for a pending (un-materialised) slot.</param>
/// <param name="Presenters">Presenters (snapshot for on-air, recurrence's presenters for pending).</param>
/// <param name="BeginsAt">Weekly grid slot start.</param>
/// <param name="EndsAt">Weekly grid slot end.</param>
/// <param name="Status">on_air | next_scheduled | pending | offered | requested | visitor. dJs (SytaNex.requests) and visitors (SytaNex.futureLive) are NOT issued by this API — they're injected localy.</param>
/// <param name="ListenerCount">Live listeners. `null` for a pending (no live audience).</param>
/// <param name="ListenerPeak">Show peak. `null` for pending.</param>
/// <param name="PresenterReplays">Presenters with a replay (>0) displaying.</param>
/// <param name="StartsAt"> Absolute local start (an on-air instance). Null for pending.</param>
/// <param name="InstanceEndsAt"> Absolute local end (an on-air instance). Null for pending.</param>
/// <param name="RecurrenceId"> Recurrence id to jump to (pending and on-air).</param>
/// <param name="DurationMinutes"> Nominal duration in minutes (the client uses this rather than ends_at - begins_at, which can wrap past midnight).</param>
/// <param name="PublicUrl"> Absolute URL of the on-air instance (on-air only).</param>
/// <param name="RequestId">Id of the scheduling request behind this slot; for an offered slot, what rsvp accepts. `null` for on-air/pending.</param>
/// <param name="HouseTaken">A house segment occupies the timeline here. Only meaningful where the server actually renders the house run — see `*Html`. `false` when `*Html` is null.</param>
/// <param name="TitleHtml"> The title as the website renders it: "TITLE by@presenter" with the presenter linked, html-escaped. `null` unless this reflects what the site shows; `title` carries the raw string otherwise.</param>
/// <param name="PresentersHtml"> The presenter list as the website renders it (the substring of `title_html` after " by"). `null` when the title is left under house rules — the site then renders neither title nor presenters, so the client must not invent a byline. Unlinked off-air.</param>
/// <remarks> One item in the live schedule page's shows_json.</remarks>
public record ScheduledShow(
    string Title,
    IReadOnlyList<Presenter> Presenters,
    DateTimeOffset? StartsAt,
    DateTimeOffset? InstanceEndsAt,
    [property: JsonPropertyName("begins_at")]
    WeeklyTime BeginsAt,
    [property: JsonPropertyName("ends_at")]
    WeeklyTime EndsAt,
    ScheduledShowStatus Status,
    long? RecurrenceId,
    int DurationMinutes,
    int? ListenerCount,
    int? ListenerPeak,
    IReadOnlyList<PresenterReplay> PresenterReplays,
    Uri PublicUrl,
    long? RequestId,
    bool HouseTaken = false,
    string? TitleHtml = null,
    string? PresentersHtml = null);

/// <summary>A presenter as stored in the on-air instance's presenters JSON.</summary>
public record Presenter(string Username, string DisplayName, bool IsHost);

/// <summary>A wall-clock time-of-day in naive UTC minutes (e.g. "02:40"). Unspecified kind.</summary>
public record WeeklyTime(int Hours, int Minutes)
{
    /// <summary>Minutes since midnight UTC.</summary>
    public int TotalMinutes => Hours * 60 + Minutes;

    public override string ToString() => $"{Hours:D2}:{Minutes:D2} UTC";
}

/// <summary>Live-schedule statuses. Must match app/models/live_schedule.rb.</summary>
public enum ScheduledShowStatus
{
    OnAir,
    NextScheduled,
    Pending,
    Offered,
    Requested,
    Visitor
}

public record FunGuysReply(string MessageId, string Chain, string Sender, string Recipient, bool Approved, string Message);

public record EscapeNow(EscapeNowShow Show, EscapeShow? Next, DateTimeOffset ServerTime, TimeSpan Interval);

public record EscapeNowShow(EscapeShow Show, DateTimeOffset EndedAt, int? Peak, DateTimeOffset? PeakAt);

public record SytaNexNow(NowShow? Show, IReadOnlyList<NowShow?> House, NextSlot Next, DateTimeOffset ServerTime, TimeSpan Interval);

public record NowShow(ScheduledShowStatus Status, DateTimeOffset ChangedAt, IReadOnlyList<Presenter> Presenters, int Listeners);

public record NextSlot(bool HouseTaken, DateTimeOffset? StartsAt, int? Peak, DateTimeOffset? PeakAt, IReadOnlyList<PresenterReplay> PresenterReplays, int? SlotSeconds);

public record Schedule(DateTimeOffset WeekStart, IReadOnlyList<ScheduledShow> Shows);

public record EscapeSchedule(DateTimeOffset Date, IReadOnlyList<EscapeShow> Shows);

public record EscapeShow(string Title, IReadOnlyList<Presenter> Presenters, DateTimeOffset StartsAt, DateTimeOffset EndsAt);

// ── Help ──

public record HelpPage(Tutorial Tutorials, WelcomePage Welcome, WhatsNew WhatsNew);

public record Tutorial(string Title, string Url, IReadOnlyList<TutorialChapter> Chapters);

public record TutorialChapter(string Title, int Time, string Url);

public record WelcomePage(Streams Streams);

public record Streams(IReadOnlyList<HelpBlock> Body, string Title);

public record WhatsNew(IReadOnlyList<IReadOnlyList<HelpRun>> Changelog);

public record HelpBlock(IReadOnlyList<HelpRun> Runs, string Style);

public record HelpRun(string Text, Uri? Url, string? Style);

public record MessageReply(bool Success);

public record ProblemReport(long Id);

public record BlogPost(int? Id, string Title, string Url);

public record MastodonFeed(MastodonAccount Account, MastodonInfo Info, IReadOnlyList<MastodonPost> LocalFeed);

public record NowPlaying(string? Track, Uri? Cover, DateTimeOffset? EndsAt);

public record Station(IReadOnlyList<Uri> Streams, Uri Website, string ContactEmail, IReadOnlyList<Uri> DjApps, string? BugReportsUrl);

public record ReplaysReply(IReadOnlyList<PresenterReplay> Presenters);

public record PresenterReplay(string Username, string Title, bool Category);

public record ReplayTracksReply(string Presenter, IReadOnlyList<ReplayTrack> Tracks);

public record ReplayTrack(string Start, Uri? Cover, string? Artist, string Title);
