namespace SytaNex;

public static class ReplayOrdering
{
    // Each presenter who has replays, with their replays sorted by air date.
    public static IReadOnlyList<Presenter> ByPresenter(IEnumerable<Presenter> people, bool oldestFirst) =>
        people
            .Where(p => p.Replays is { Count: > 0 })
            .Select(p => p with
            {
                Replays = (oldestFirst
                    ? p.Replays!.OrderBy(r => r.Aired)
                    : p.Replays!.OrderByDescending(r => r.Aired)).ToList(),
            })
            .ToList();

    /// <summary>
    /// Replays shared by several presenters share a Url, so each Url shows up once here. It keeps
    /// the first presenter's copy of the replay and that presenter's Id, and joins all their
    /// distinct names.
    /// </summary>
    public static IReadOnlyList<DatedReplay> ByDate(IEnumerable<Presenter> people, bool oldestFirst)
    {
        var onAir = people
            .SelectMany(p => (p.Replays ?? []).Select(r => new { p, r }))
            .GroupBy(x => x.r.Url)
            .Select(g => new DatedReplay(
                g.First().r,
                Names(g.Select(x => x.p.Name).Distinct().ToList()),
                g.First().p.Id));

        // ByDay depends on this order: grouping keeps first-seen order, so the days come out in
        // this same sort.
        return (oldestFirst
            ? onAir.OrderBy(s => s.Replay.Aired)
            : onAir.OrderByDescending(s => s.Replay.Aired)).ToList();
    }

    // By day in the station's time - most recent (or oldest) first, and
    // within a day the same order the chosen sort gives.
    public static IReadOnlyList<ReplayDay> ByDay(IEnumerable<Presenter> people, bool oldestFirst, TimeZoneInfo zone) =>
        ByDate(people, oldestFirst)
            .GroupBy(s => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(s.Replay.Aired, zone).DateTime))
            .Select(g => new ReplayDay(g.Key, g.ToList()))
            .ToList();

    // "Today", "Yesterday", or the date spelled out.
    public static string DayName(DateOnly day, DateOnly today) =>
        day == today ? "Today" :
        day == today.AddDays(-1) ? "Yesterday" :
        day.ToString("dddd d MMMM", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Never empty, since each group holds at least one presenter. One name stays as is, two give
    /// "A and B", three give "A, B and C".
    /// </summary>
    private static string Names(IReadOnlyList<string> names) =>
        names.Count == 1
            ? names[0]
            : string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1];
}

/// <summary>
/// PresenterId is the first presenter's Id when the replay is shared.
/// </summary>
public sealed record DatedReplay(PresenterReplay Replay, string Presenters, int PresenterId);

// One day's replays in the station's time.
public sealed record ReplayDay(DateOnly Day, IReadOnlyList<DatedReplay> Shows);
