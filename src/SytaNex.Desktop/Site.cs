using System.Net.Http;
using System.Text.Json;
using System.Windows.Threading;

namespace SytaNex.Desktop;

/// <summary>The live state of SytaNex: the station, the schedule, and what is on now.</summary>
public sealed class Site
{
    /// <summary>
    /// A timeout shows up as TaskCanceledException, which RefreshAsync catches.
    /// </summary>
    public HttpClient Http { get; } = new() { Timeout = TimeSpan.FromSeconds(20) };
    public SytaNexClient Client { get; }
    public Station? Station { get; private set; }
    public NowPlaying? Now { get; private set; }
    public Schedule? Schedule { get; private set; }
    public EscapeSchedule? EscapeSchedule { get; private set; }

    /// <summary>Why now-playing is unavailable, in words, or <see langword="null"/> when it is available.</summary>
    public string? Problem { get; private set; }

    /// <summary>The schedules change rarely; they are reloaded at most once an hour.</summary>
    private DateTimeOffset schedulesLoaded = DateTimeOffset.MinValue;

    public const string CantReach = "SytaNex couldn't be reached. Check your connection; the app will keep trying.";

    /// <summary>Raised whenever the state is refreshed, after the new state is in place.</summary>
    public event Action<NowPlaying?>? Changed;

    private readonly DispatcherTimer timer;

    public Site()
    {
        Http.DefaultRequestHeaders.UserAgent.ParseAdd($"SytaNex-Windows/{Updates.Running}");
        Client = new SytaNexClient(Http);
        timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        timer.Tick += async (_, _) => await RefreshAsync();
    }

    /// <summary>Gets the first of the state, and keeps it fresh.</summary>
    public async Task StartAsync()
    {
        await RefreshAsync();
        timer.Start();
    }

    /// <summary>Gets the station, what is on now, and (once an hour) the schedules.</summary>
    public async Task RefreshAsync()
    {
        // Passed to Changed, so listeners can compare the old now-playing with the new.
        var before = Now;
        try
        {
            Station = await Client.GetStationAsync();
            Now = await Client.GetNowPlayingAsync();
            // A missing schedule forces a load. Otherwise the schedules are loaded only after an
            // hour, for example at 10:05 after 9:00.
            if (Schedule is null || DateTimeOffset.Now - schedulesLoaded > TimeSpan.FromHours(1))
            {
                Schedule = await Client.GetScheduleAsync();
                EscapeSchedule = await Client.GetEscapeScheduleAsync();
                schedulesLoaded = DateTimeOffset.Now;
            }
            // On failure, the last Station, Now and schedules are kept, and only Problem changes.
            Problem = null;
        }
        catch (Exception failure) when (
            failure is HttpRequestException or TaskCanceledException or JsonException)
        {
            Problem = CantReach;
        }
        // Raised on failure too, so listeners can show Problem.
        Changed?.Invoke(before);
    }

    /// <summary>The scheduled show and when it started, at a moment, if SytaNex's own schedule is loaded.</summary>
    public (ScheduledShow Show, DateTimeOffset Started)? ShowAt(DateTimeOffset at)
        => Schedule is null ? null : ScheduleDays.ShowAt(Schedule, at);

    /// <summary>The Mushroom Escape title and when it started, at a moment.</summary>
    public EscapeTitle? EscapeTitleAt(DateTimeOffset at)
        => Now?.Escape.Titles?.LastOrDefault(title => title.Start <= at);

    /// <summary>What a moment was called on SytaNex: a show with its presenter, a DJ, the pot, or music.</summary>
    public static (string show, string song) Describe(NowPlaying now, string station)
    {
        if (station == Stations.Escape)
            return (now.Escape.Show?.Title ?? "Mushroom Escape", now.Escape.Song);
        var sytanex = now.Sytanex;
        // The arms are tried in order. The first needs both show and presenter.
        var show = sytanex.Type switch
        {
            OnAirType.Show when sytanex.Show is not null && sytanex.Presenter is not null => $"{sytanex.Show.Title} with {sytanex.Presenter.Name}",
            OnAirType.Show when sytanex.Show is not null => sytanex.Show.Title,
            OnAirType.Dj when sytanex.Presenter is not null => sytanex.Presenter.Name,
            OnAirType.Pot => "The Mushroom Pot",
            _ => "Music",
        };
        return (show, sytanex.Song);
    }

    /// <summary>What kind of show it is, in the schedule's own words.</summary>
    public static string KindText(string kind) => kind switch
    {
        ShowKind.Live => "live",
        ShowKind.Replay => "a replay",
        _ => "pre-recorded",
    };

    /// <summary>A length in wholly ordinary words.</summary>
    public static string Duration(int seconds)
    {
        // 3725 gives "1 hour 2 minutes", 3600 gives "1 hour", 90 gives "1 minute" (the seconds are
        // dropped), and 45 gives "45 seconds".
        return seconds >= 3600
            ? Count(seconds / 3600, "hour") + (seconds % 3600 / 60 > 0 ? " " + Count(seconds % 3600 / 60, "minute") : "")
            : seconds >= 60 ? Count(seconds / 60, "minute") : Count(seconds, "second");
    }

    /// <summary>
    /// 0 gives "0 seconds".
    /// </summary>
    static string Count(int n, string unit) => n == 1 ? $"1 {unit}" : $"{n} {unit}s";
}
