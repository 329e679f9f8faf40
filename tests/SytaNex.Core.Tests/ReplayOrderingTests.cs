/*
 * Checks ReplayOrdering's views of presenters' replays: grouped by presenter, as one dated list
 * with shared replays merged, and by the station's day, along with the names given to days. People
 * includes a replay shared by three presenters, one airing late in the evening, and a presenter
 * with none.
 */
namespace SytaNex.Tests;

public class ReplayOrderingTests
{
    static readonly TimeSpan Est = TimeSpan.FromHours(-5);

    /// <summary>
    /// Every replay airs at a -5 hours offset, by default at 20:00, which decides which day it
    /// falls on once shifted to another zone.
    /// </summary>
    static PresenterReplay Replay(string url, int day, int hour = 20) => new(1, "Show " + url, new(2026, 1, day, hour, 0, 0, Est), url);

    static Presenter Person(int id, string name, params PresenterReplay[] replays) =>
        new(id, name, "p", "m", null, true, replays.Length == 0 ? null : replays);

    /// <summary>
    /// joint appears under three presenters with the same address and is expected to be listed once
    /// by date.
    /// </summary>
    static readonly Presenter[] People =
    [
        Person(1, "Ash", Replay("a", 5), Replay("joint", 9)),
        Person(2, "Bo", Replay("joint", 9), Replay("b", 12, 23)),
        Person(3, "Cy", Replay("joint", 9)),
        Person(4, "Di"),
    ];

    [Theory]
    [InlineData(false, new[] { "joint", "a" })]
    [InlineData(true, new[] { "a", "joint" })]
    public void ListsEachPresenterWithReplays(bool oldestFirst, string[] ashs)
    {
        var people = ReplayOrdering.ByPresenter(People, oldestFirst);

        // Di has no replays and is expected to be left out.
        Assert.Equal(["Ash", "Bo", "Cy"], people.Select(p => p.Name));
        Assert.Equal(ashs, people[0].Replays!.Select(r => r.Url));
    }

    [Theory]
    [InlineData(false, new[] { "b", "joint", "a" })]
    [InlineData(true, new[] { "a", "joint", "b" })]
    public void ListsEachReplayOnceByDate(bool oldestFirst, string[] urls)
    {
        var replays = ReplayOrdering.ByDate(People, oldestFirst);

        Assert.Equal(urls, replays.Select(r => r.Replay.Url));
        // A shared replay names all its presenters in list order, joined with commas and "and",
        // and keeps the first presenter's id.
        Assert.Equal(("Ash, Bo and Cy", 1), replays.Where(r => r.Replay.Url == "joint").Select(r => (r.Presenters, r.PresenterId)).Single());
        Assert.Equal("Bo", replays.Single(r => r.Replay.Url == "b").Presenters);
    }

    [Fact]
    public void GroupsReplaysByTheStationsDay()
    {
        // In UTC, 20:00 at -5 is 01:00 the next day and 23:00 is 04:00. So a falls on the 6th,
        // joint on the 10th and b on the 13th, newest first.
        var days = ReplayOrdering.ByDay(People, false, TimeZoneInfo.CreateCustomTimeZone("UTC", TimeSpan.Zero, "UTC", "UTC"));

        Assert.Equal([new DateOnly(2026, 1, 13), new DateOnly(2026, 1, 10), new DateOnly(2026, 1, 6)], days.Select(d => d.Day));
        Assert.Equal("b", Assert.Single(days[0].Shows).Replay.Url);
    }

    [Theory]
    [InlineData(14, "Today")]
    [InlineData(13, "Yesterday")]
    [InlineData(12, "Monday 12 January")]
    public void NamesTheDay(int day, string name) =>
        Assert.Equal(name, ReplayOrdering.DayName(new DateOnly(2026, 1, day), new DateOnly(2026, 1, 14)));
}
