/*
 * Weekly recurring times and slots, plus concrete dated start and end pairs.
 */
namespace SytaNex;

public sealed record WeeklyTime(int Day, string Time)
{
    public DayOfWeek DayOfWeek => (DayOfWeek)Day;

    /// <summary>
    /// Throws FormatException unless Time is two-digit 24-hour HH:mm, e.g. "07:30".
    /// </summary>
    public TimeOnly TimeOfDay => TimeOnly.ParseExact(Time, "HH:mm");
}

public sealed record WeeklySlot(WeeklyTime Start, WeeklyTime End);

public sealed record NextSlot(DateTimeOffset Start, DateTimeOffset End);
