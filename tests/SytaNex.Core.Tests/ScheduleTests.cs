/*
 * Pins the schedule's date arithmetic to one fixed moment, Now. It checks how shows are grouped
 * into days in the listener's zone, which Escape showings fill a week from the one on now, how
 * days are named, which show airs at a given moment, and how weekly times and week steps keep the
 * station's wall clock across a clock change.
 */
using System.Globalization;

namespace SytaNex.Tests;

public class ScheduleTests
{
    static readonly TimeSpan Est = TimeSpan.FromHours(-5), Edt = TimeSpan.FromHours(-4);

    // Wednesday 14 January 2026, 8pm in New York.
    static readonly DateTimeOffset Now = new(2026, 1, 14, 20, 0, 0, Est);

    /// <summary>
    /// A fixed +1 zone with no clock changes, so the listener is six hours ahead of Now's offset.
    /// </summary>
    static readonly TimeZoneInfo Berlin = TimeZoneInfo.CreateCustomTimeZone("Test +1", TimeSpan.FromHours(1), "Test +1", "Test +1");

    static ScheduledShow Show(int id, DateTimeOffset start, int minutes) =>
        new(id, "Show " + id, "live", new Presenter(1, "Robin", "p", "m", null, true), false, null, null,
            new NextSlot(start, start.AddMinutes(minutes)));

    static Schedule Week(params ScheduledShow[] shows) => new("America/New_York", shows);

    [Fact]
    public void GroupsTheWeekByTheDayEachShowAirsWhereTheListenerIs()
    {
        // Now at 20:00 -5 is 02:00 the next day at +1. Show 3, from 17:00 to 18:00 -5, is 23:00 to
        // 00:00 at +1, so it stays on the listener's Wednesday even though it has already ended.
        // Show 2 moves to Thursday and show 1 to Friday. Show 4 lasts zero minutes and is expected
        // to be absent.
        var schedule = Week(Show(1, Now.AddDays(1), 60), Show(2, Now, 120), Show(3, Now.AddHours(-3), 60), Show(4, Now.AddHours(1), 0));

        var days = ScheduleDays.ForWeek(schedule, Berlin);

        Assert.Equal([new DateOnly(2026, 1, 14), new DateOnly(2026, 1, 15), new DateOnly(2026, 1, 16)], days.Select(d => d.Date));
        Assert.Equal([[3], [2], [1]], days.Select(d => d.Items.Select(s => s.Id)));
    }

    [Fact]
    public void ListsAWeekOfEscapeShowingsFromTheOneOnNow()
    {
        var schedule = new EscapeSchedule("America/New_York",
        [
            new(1, "Earlier", null, null, [new WeeklyTime(3, "17:00")]),
            new(2, "On now", null, null, [new WeeklyTime(3, "19:00")]),
            new(3, "Noon", null, null, [new WeeklyTime(3, "12:00"), new WeeklyTime(4, "09:00")]),
        ]);

        // Items pair a show with the index of its weekly time. (3,1) is the Thursday 09:00 slot
        // and (3,0) the Wednesday noon slot a week on. The first item starts at 19:00, before Now,
        // as the showing on now, and 17:00 is passed over.
        var days = ScheduleDays.ForWeek(schedule, Now, StationTime.Eastern);

        Assert.Equal([new DateOnly(2026, 1, 14), new DateOnly(2026, 1, 15), new DateOnly(2026, 1, 21)], days.Select(d => d.Date));
        var showings = days.SelectMany(d => d.Items).ToList();
        Assert.Equal([(2, 0), (3, 1), (3, 0)], showings.Select(s => (s.Show.Id, s.Time)));
        Assert.Equal(new DateTimeOffset(2026, 1, 14, 19, 0, 0, Est), showings[0].Start);
    }

    [Theory]
    [InlineData(14, "Today, Wednesday 14 January", "Today")]
    [InlineData(15, "Tomorrow, Thursday 15 January", "Tomorrow")]
    [InlineData(20, "Tuesday 20 January", "Tuesday")]
    [InlineData(21, "Wednesday 21 January", "Next Wednesday")]
    public void NamesTheDay(int day, string heading, string tab)
    {
        // The invariant culture fixes the day and month names, whatever the machine's culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var date = new DateOnly(2026, 1, day);
        var today = new DateOnly(2026, 1, 14);

        // Dates within the week get plain weekday tabs. The date seven days on gets "Next" in its
        // tab but not in its heading.
        Assert.Equal((heading, tab), (ScheduleDays.DayHeading(date, today), ScheduleDays.DayTab(date, today)));
    }

    [Theory]
    [InlineData(30, 0)]
    [InlineData(-7 * 24 * 60 + 30, -7)]
    [InlineData(-60, null)]
    [InlineData(150, null)]
    public void FindsTheShowAiringAtAMoment(int minutes, int? airedDaysAgo)
    {
        // Show 2 runs 120 minutes from Now, and show 1, three days away, is never hit.
        var schedule = Week(Show(1, Now.AddDays(3), 60), Show(2, Now, 120));

        (int, DateTimeOffset)? airing = ScheduleDays.ShowAt(schedule, Now.AddMinutes(minutes)) is var (show, aired) ? (show.Id, aired) : null;

        Assert.Equal(airedDaysAgo is { } days ? (2, Now.AddDays(days)) : null, airing);
    }

    [Theory]
    [InlineData(5, "18:00", "2026-03-06T18:00:00-05:00")]
    [InlineData(0, "10:00", "2026-03-08T10:00:00-04:00")]
    [InlineData(5, "12:00", "2026-03-13T12:00:00-04:00")]
    public void FindsTheNextOccurrenceOfAWeeklyTime(int day, string time, string next)
    {
        // Friday 6 March 2026 at noon in New York; the clocks go forward on Sunday the 8th.
        var now = new DateTimeOffset(2026, 3, 6, 17, 0, 0, TimeSpan.Zero);

        // 17:00 UTC is 12:00 at -5. Friday 18:00 is later the same day. Sunday 10:00 comes after
        // the change and carries -4. Friday 12:00 equals now exactly and moves a week on.
        var found = StationTime.NextOccurrence(new WeeklyTime(day, time), now);

        Assert.Equal((DateTimeOffset.Parse(next, CultureInfo.InvariantCulture), DateTimeOffset.Parse(next, CultureInfo.InvariantCulture).Offset),
            (found, found.Offset));
    }

    [Fact]
    public void MovesByWeeksKeepingTheStationsClock()
    {
        var before = new DateTimeOffset(2026, 3, 6, 9, 0, 0, Est);
        var after = new DateTimeOffset(2026, 3, 13, 9, 0, 0, Edt);

        // A UTC start still lands on 09:00 station time at -4 after the change. Four weeks on
        // stays at 09:00 -4, and WeekEarlier goes back to 09:00 -5.
        Assert.Equal((after, Edt), (StationTime.WeeksLater(before.ToUniversalTime(), 1), StationTime.WeeksLater(before, 1).Offset));
        Assert.Equal(new DateTimeOffset(2026, 4, 3, 9, 0, 0, Edt), StationTime.WeeksLater(before, 4));
        Assert.Equal((before, Est), (StationTime.WeekEarlier(after), StationTime.WeekEarlier(after).Offset));
    }
}
