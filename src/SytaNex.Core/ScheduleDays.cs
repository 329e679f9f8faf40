namespace SytaNex;

/// <summary>Shows on the schedule, grouped by the day they air on.</summary>
public static class ScheduleDays
{
  /// <summary>The schedule grouped by the day each show airs on, in the order aired.</summary>
  /// <remarks>
  /// Shows that run for no length of time are left out.
  /// </remarks>
  public static IReadOnlyList<ScheduleDay<ScheduledShow>> ForWeek(Schedule schedule, TimeZoneInfo zone)
  {
    // GroupBy keeps the order keys first appear in, so sorting first puts the days, and the shows
    // within each, in airing order. Days are dates in zone, not UTC.
    return schedule.Shows
      .Where(s => s.Next.End > s.Next.Start)
      .OrderBy(s => s.Next.Start)
      .GroupBy(s => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(s.Next.Start, zone).DateTime))
      .Select(day => new ScheduleDay<ScheduledShow>(day.Key, day.ToList()))
      .ToList();
  }

  /// <summary>One week's showings grouped by the day they air on, in the order aired.</summary>
  /// <remarks>
  /// Each weekly time is resolved from a few hours before <paramref name="now"/>, so a showing that
  /// is still airing stays listed. The list starts at the latest showing that has begun and runs
  /// until a week from <paramref name="now"/>.
  /// </remarks>
  public static IReadOnlyList<ScheduleDay<EscapeShowing>> ForWeek(EscapeSchedule schedule, DateTimeOffset now, TimeZoneInfo zone)
  {
    // Resolving from four hours back keeps a showing that began under four hours ago at this
    // week's start rather than next week's.
    var from = now.AddHours(-4);

    var airings = schedule.Shows
      .SelectMany(show => show.Times.Select((time, i) => new EscapeShowing(show, StationTime.NextOccurrence(time, from), i)))
      .OrderBy(s => s.Start)
      .ToList();

    // Showings before the latest one that has begun are dropped; when none has begun this is -1
    // and the list starts at the first.
    var current = airings.FindLastIndex(s => s.Start <= now);
    return airings.Skip(Math.Max(current, 0))
      .Where(s => s.Start < now.AddDays(7))
      .GroupBy(s => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(s.Start, zone).DateTime))
      .Select(day => new ScheduleDay<EscapeShowing>(day.Key, day.ToList()))
      .ToList();
  }

  /// <summary>The heading for this date's shows.</summary>
  /// <param name="date">The day to show.</param>
  /// <param name="today">The station's date today.</param>
  public static string DayHeading(DateOnly date, DateOnly today) =>
    DayName(date, today) is { } name ? $"{name}, {date:dddd d MMMM}" : date.ToString("dddd d MMMM");

  /// <summary>The name of the day's tab.</summary>
  public static string DayTab(DateOnly date, DateOnly today) =>
    DayName(date, today) ?? (date < today.AddDays(7) ? date.ToString("dddd") : "Next " + date.ToString("dddd"));

  static string? DayName(DateOnly date, DateOnly today) =>
    date == today ? "Today" :
    date == today.AddDays(1) ? "Tomorrow" :
    null;

  /// <summary>The show airing at a moment in time, and the time it aired.</summary>
  public static (ScheduledShow Airing, DateTimeOffset Aired)? ShowAt(Schedule schedule, DateTimeOffset at)
  {
    foreach (var show in schedule.Shows)
    {
      // A start after the moment means the airing covering it, if any, began a week earlier.
      var (aired, ended) = show.Next.Start > at
        ? (StationTime.WeekEarlier(show.Next.Start), StationTime.WeekEarlier(show.Next.End))
        : (show.Next.Start, show.Next.End);
      if (aired <= at && at < ended)
      {
        return (show, aired);
      }
    }
    return null;
  }
}
