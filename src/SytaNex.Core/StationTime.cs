namespace SytaNex;

/// <summary>The station's own timezone, rather than the device's.</summary>
/// <remarks>
/// The station's times are in New York, and a phone may be in another timezone, so times the
/// app uses or displays are converted here.
/// </remarks>
public static class StationTime
{
  public static readonly TimeZoneInfo Eastern = FindEastern();

  static TimeZoneInfo FindEastern()
  {
    // The IANA id is tried first, then the Windows id; if neither exists, the second lookup's
    // exception escapes.
    try { return TimeZoneInfo.FindSystemTimeZoneById("America/New_York"); }
    catch (TimeZoneNotFoundException) { return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"); }
  }

  public static DateTimeOffset Now(DateTimeOffset? now = null) =>
    TimeZoneInfo.ConvertTime(now ?? DateTimeOffset.Now, Eastern);

  /// <summary>The same time a week earlier, so its offset is the station's then rather than now.</summary>
  public static DateTimeOffset WeekEarlier(DateTimeOffset time)
  {
    // Stepping back on the wall clock keeps the time of day across a daylight saving change: 20:00
    // at -04:00 becomes 20:00 at -05:00 if the earlier week was standard time.
    var instant = Now(time).DateTime.AddDays(-7);
    return new DateTimeOffset(instant, Eastern.GetUtcOffset(instant));
  }

  /// <summary>The same time a number of weeks later, so its offset is the station's then rather than now.</summary>
  public static DateTimeOffset WeeksLater(DateTimeOffset time, int weeks)
  {
    var instant = Now(time).DateTime.AddDays(7 * weeks);
    return new DateTimeOffset(instant, Eastern.GetUtcOffset(instant));
  }

  /// <summary>When a weekly time next comes round after a moment in time.</summary>
  /// <remarks>
  /// The weekly time is in the station's timezone, so the showing is on that day and time
  /// whatever timezone the device is in.
  /// </remarks>
  public static DateTimeOffset NextOccurrence(WeeklyTime time, DateTimeOffset now)
  {
    var current = Now(now);
    var days = ((int)time.DayOfWeek - (int)current.DayOfWeek + 7) % 7;
    var instant = current.Date.AddDays(days) + time.TimeOfDay.ToTimeSpan();
    // Only a strictly later instant counts, so a weekly time equal to the moment gives next
    // week's.
    if (instant <= current.DateTime)
    {
      instant = instant.AddDays(7);
    }
    return new DateTimeOffset(instant, Eastern.GetUtcOffset(instant));
  }
}
