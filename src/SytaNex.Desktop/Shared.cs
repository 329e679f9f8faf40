using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace SytaNex.Desktop;

/// <summary>
/// The bits shared between areas: starting an audio source (only one plays at once),
/// the Mastodon account, and opening a web page.
/// </summary>
public static class Shared
{
    /// <summary>The station's site, where its details and schedule come from.</summary>
    public static Site Site { get; } = new();

    /// <summary>
    /// Built with Application.Current's dispatcher, so Shared must not be touched before the
    /// Application exists.
    /// </summary>
    public static StreamPlayer Player { get; } = new(Application.Current.Dispatcher);
    /// <summary>
    /// Uses Site.Http, so it depends on Site being initialised above it.
    /// </summary>
    public static MastodonClient Mastodon { get; } = new(Site.Http);

    /// <summary>Announces that one audio source has started (so the others stop).</summary>
    public static void StartedAudio(string what) => AudioStarted?.Invoke(what);
    /// <summary>
    /// The values sent are "live" and "replay". Each area stops its own audio when another starts.
    /// </summary>
    public static event Action<string>? AudioStarted;

    /// <summary>Opens an address in the listener's own web browser.</summary>
    public static void OpenInBrowser(string address)
    {
        try
        {
            // Shell execute is what opens a web address in the default browser.
            Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException)
        {
            Announcer.Say("Your browser couldn't be opened.");
        }
    }

    /// <summary>Starts a station's live stream.</summary>
    public static void Play(string station)
    {
        var streams = Site.Station?.Streams;
        if (streams is null)
        {
            Announcer.Say(Site.CantReach);
            return;
        }
        // Sent before playing, so a replay pauses before the stream starts.
        StartedAudio("live");
        if (station == Stations.Escape)
            Player.Play(station, streams.Escape, streams.EscapeTimeshift);
        else
            Player.Play(station, streams.Sytanex, streams.SytanexTimeshift);
    }
}
