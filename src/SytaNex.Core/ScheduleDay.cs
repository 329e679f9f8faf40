namespace SytaNex;

// One day of a schedule.
public sealed record ScheduleDay<T>(DateOnly Date, IReadOnlyList<T> Items);
