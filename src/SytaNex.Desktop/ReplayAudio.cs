using System.Windows.Threading;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace SytaNex.Desktop;

/// <summary>
/// A replay's own recording, played by Windows' MediaPlayer through the sound card chosen in
/// Settings, as StreamPlayer plays the live streams. What happens to it is told to the view on
/// its own thread.
/// </summary>
public sealed class ReplayAudio
{
    private readonly Dispatcher dispatcher;
    private readonly MediaPlayer media = new() { AudioCategory = MediaPlayerAudioCategory.Media };
    private readonly DispatcherTimer ticker = new() { Interval = TimeSpan.FromSeconds(5) };
    private readonly Action<bool, int, int> state;
    private bool closed;       // the player is gone; its events may still arrive

    /// <param name="ready">Told the length in seconds once the recording has opened.</param>
    /// <param name="state">Told whether it's playing, where and of how long, as that changes and every few seconds while it plays.</param>
    /// <param name="failed">Told when the recording can't be played.</param>
    public ReplayAudio(string address, Dispatcher dispatcher, Action<int> ready, Action<bool, int, int> state, Action failed)
    {
        this.dispatcher = dispatcher;
        this.state = state;
        media.Volume = Shared.Player.Volume;
        // MediaPlayer's events come on other threads. Raise brings them to the view's thread and
        // drops them once closed.
        media.MediaOpened += (_, _) => Raise(() => ready(Seconds(media.PlaybackSession.NaturalDuration)));
        media.MediaFailed += (_, _) => Raise(failed);
        media.MediaEnded += (_, _) => Raise(Report);
        // Buffering and opening aren't reported here. While it plays, the ticker reports instead.
        media.PlaybackSession.PlaybackStateChanged += (session, _) =>
        {
            if (session.PlaybackState is MediaPlaybackState.Playing or MediaPlaybackState.Paused) Raise(Report);
        };
        // A DispatcherTimer ticks on the thread that made it, which is already the view's, so no
        // Raise is needed.
        ticker.Tick += (_, _) => Report();
        _ = OpenAsync(address);
    }

    private async Task OpenAsync(string address)
    {
        var device = await SoundDevices.FindAsync(Store.Settings.PlayDevice);
        // Close may have run during the device lookup, and the disposed player mustn't be given a
        // source.
        if (closed) return;
        media.AudioDevice = device;
        media.Source = MediaSource.CreateFromUri(new Uri(address));
    }

    public void SetVolume(double volume) => media.Volume = volume;

    public void TogglePlay()
    {
        if (media.PlaybackSession.PlaybackState == MediaPlaybackState.Playing) media.Pause();
        else media.Play();
    }

    public void Pause() => media.Pause();

    public void PlayFrom(int seconds)
    {
        media.PlaybackSession.Position = TimeSpan.FromSeconds(seconds);
        media.Play();
    }

    /// <summary>Seconds back (negative) or forward, kept within the recording.</summary>
    public void Skip(int seconds)
    {
        var session = media.PlaybackSession;
        var moved = session.Position + TimeSpan.FromSeconds(seconds);
        // Kept between zero and the length: at 0:10, going 30 seconds back gives 0:00.
        session.Position = moved < TimeSpan.Zero ? TimeSpan.Zero
            : moved > session.NaturalDuration ? session.NaturalDuration : moved;
    }

    /// <summary>Done with for good: nothing reaches the player, or the view, afterwards.</summary>
    public void Close()
    {
        // Set first, so events already queued for the view are dropped.
        closed = true;
        ticker.Stop();
        media.Dispose();
    }

    private void Report()
    {
        var session = media.PlaybackSession;
        // Buffering counts as playing, so the view doesn't flicker to paused while data loads.
        var playing = session.PlaybackState is MediaPlaybackState.Playing or MediaPlaybackState.Buffering;
        ticker.IsEnabled = playing;
        state(playing, Seconds(session.Position), Seconds(session.NaturalDuration));
    }

    /// <summary>
    /// Whole seconds, rounded down: 59.9 seconds is 59.
    /// </summary>
    private static int Seconds(TimeSpan time) => (int)time.TotalSeconds;

    private void Raise(Action told) => dispatcher.BeginInvoke(() =>
    {
        if (!closed) told();
    });
}
