using System.Windows.Threading;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media.Streaming.Adaptive;

namespace SytaNex.Desktop;

/// What is playing, wanted or not. Windows' own MediaPlayer opens a stream
/// URL and everything past it is ours: the system's taskbar/lock-screen
/// transport and media keys on the live edge, and rewind when the station
/// has a window underneath it.
public sealed class StreamPlayer
{
	private readonly Dispatcher dispatcher;
	private readonly MediaPlayer media = new()
	{
		AudioCategory = MediaPlayerAudioCategory.Media,
	};
	private MediaPlaybackItem? item;
	private (string title, string artist) display = ("SytaNex", "");
	private string? url;
	private bool wanted;
	private bool closed;       // the player is gone; completions may still arrive
	private bool paused;       // a live stream stopped by Pause, to open again on resume
	private int retries;
	private int opens;         // so a retry knows whether the stream was opened again while it waited

	/// How many seconds behind the live edge still count as live.
	public const int LiveSlack = 10;

	public StreamPlayer(Dispatcher dispatcher)
	{
		this.dispatcher = dispatcher;
		// The saved volume is clamped to the range 0 to 1.
		this.media.Volume = Math.Clamp(Store.Settings.Volume, 0, 1);
		// The playback state is what says "connecting".
		this.media.PlaybackSession.PlaybackStateChanged += (_, _) => this.Raise();
		// Media events arrive off the UI thread, so they go through the dispatcher.
		this.media.MediaFailed += (_, e) =>
			this.dispatcher.BeginInvoke(() => this.Failed(e.ErrorMessage));
		this.media.MediaEnded += (_, _) =>
			// Past the live window: redial, like it fell over.
			this.dispatcher.BeginInvoke(() => this.Failed("ended"));
		// Headset and keyboard buttons and the taskbar flyout: next and
		// previous skip 30 seconds forward or back, always enabled.
		var commands = this.media.CommandManager;
		commands.NextBehavior.EnablingRule = MediaCommandEnablingRule.Always;
		commands.PreviousBehavior.EnablingRule = MediaCommandEnablingRule.Always;
		commands.NextReceived += (_, e) =>
		{
			e.Handled = true;
			this.dispatcher.BeginInvoke(() => this.Skip(30));
		};
		commands.PreviousReceived += (_, e) =>
		{
			e.Handled = true;
			this.dispatcher.BeginInvoke(() => this.Skip(-30));
		};
		// Not awaited. The device is applied whenever it is found.
		_ = this.UseDeviceAsync();
	}

	public async Task UseDeviceAsync()
	{
		var device = await SoundDevices.FindAsync(Store.Settings.PlayDevice);
		// The player may have been closed and disposed before the search finished.
		if (!this.closed) this.media.AudioDevice = device;
	}

	/// <summary>
	/// Opening and buffering count as playing.
	/// </summary>
	public bool IsPlaying => !this.closed &&
		this.media.PlaybackSession.PlaybackState is
			MediaPlaybackState.Opening or MediaPlaybackState.Buffering or MediaPlaybackState.Playing;

	public bool IsConnecting => !this.closed &&
		this.media.PlaybackSession.PlaybackState is MediaPlaybackState.Opening or MediaPlaybackState.Buffering;

	public bool IsPlayingStation(string station)
		=> this.Station == station && this.IsPlaying;

	public string Station { get; private set; } = Stations.SytaNex;

	/// Whether Skip and PlayFrom have a window to work in, beyond the live edge.
	public bool Rewindable { get; private set; }

	public event Action? Changed;

	/// The volume knob. Set once at construction from settings and saved
	/// whenever it moves.
	public double Volume
	{
		get => this.media.Volume;
		set
		{
			this.media.Volume = Math.Clamp(value, 0, 1);
			Store.Settings.Volume = this.media.Volume; // a player's memory, restored at startup
			Store.Save();
			this.VolumeChanged?.Invoke(this.media.Volume);
		}
	}
	public event Action<double>? VolumeChanged;

	/// Tune in to a station: the timeshift stream when there is one, the
	/// live stream otherwise.
	public void Play(string station, string liveUrl, string? timeshiftUrl)
	{
		this.Station = station;
		this.Rewindable = timeshiftUrl is not null;
		this.url = timeshiftUrl ?? liveUrl;
		this.wanted = true;
		// A fresh tune-in starts the retry shape over.
		this.retries = 0;
		_ = this.Open();
	}

	private async Task Open()
	{
		this.paused = false;
		// A retry waiting in Failed compares this count, so it stands down if something opened the
		// stream in the meantime.
		this.opens++;
		var given = new Uri(this.url!);
		Windows.Media.Core.MediaSource source;
		if (this.Rewindable)
		{
			// The window is an adaptive playlist.
			var created = await AdaptiveMediaSource.CreateFromUriAsync(given);
			// A playlist that can't be opened goes through the same retry as a playback failure.
			if (created.Status != AdaptiveMediaSourceCreationStatus.Success)
			{
				this.Failed(created.Status.ToString());
				return;
			}
			source = MediaSource.CreateFromAdaptiveMediaSource(created.MediaSource);
		}
		else source = MediaSource.CreateFromUri(given);
		this.item = new MediaPlaybackItem(source);
		this.ApplyDisplay();
		this.media.Source = this.item;
		this.media.Play();
		this.Raise();
	}

	/// The retry shape: a few seconds for the first three tries, then every
	/// 30 seconds for as long as playing is wanted.
	private async void Failed(string why)
	{
		// Nothing is retried after Stop or Close.
		if (!this.wanted || this.url is null) return;
		this.Raise();
		var opened = this.opens;
		// retries++ < 3: the first three tries wait 3 seconds, then each waits 30. Raise resets
		// the count once playback settles.
		await Task.Delay(TimeSpan.FromSeconds(this.retries++ < 3 ? 3 : 30));
		if (this.wanted && this.opens == opened) await this.Open();
	}

	/// The stop/resume button.
	public void TogglePlay()
	{
		if (this.IsPlaying) this.Pause();
		else if (this.paused)
		{
			this.wanted = true;
			_ = this.Open();
		}
		else if (this.media.Source is not null)
		{
			this.wanted = true;
			this.media.Play();
		}
	}

	/// Stops the sound while keeping the player's place: over a window there
	/// is something to pause *through*, so this pauses. Over a plain live
	/// stream there is nothing to hold the place, so it is an ordinary stop,
	/// and resuming tunes in again.
	public void Pause()
	{
		if (this.Rewindable) this.media.Pause();
		else
		{
			// Stop clears paused, so paused has to be set after it.
			this.Stop();
			this.paused = true;
		}
		this.Raise();
	}

	public void Stop()
	{
		this.wanted = false;
		this.paused = false;
		this.media.Pause();
		this.media.Source = null;
		this.item = null;
		this.Raise();
	}

	/// The window closed for good: hardware events may outlive the player
	/// object, so nothing may reach the media object afterwards.
	public void Close()
	{
		this.wanted = false;
		this.closed = true;
		// Sets closed before disposing, so Raise and the device search leave the media object
		// alone.
		this.media.Dispose();
	}

	/// Seconds back onto the air (negative) or forward, within what the
	/// station is holding. False when there was nothing to do.
	public bool Skip(int seconds)
	{
		if (!this.Rewindable || this.LiveEdge is not { } edge || this.Earliest is not { } earliest) return false;
		var session = this.media.PlaybackSession;
		var moved = session.Position + TimeSpan.FromSeconds(seconds);
		// Within 2 seconds of the window's start, back does nothing. Within LiveSlack of the edge,
		// forward does nothing.
		if (seconds < 0 && session.Position - earliest < TimeSpan.FromSeconds(2)) return false;
		if (seconds > 0 && edge - session.Position < TimeSpan.FromSeconds(LiveSlack)) return false;
		// Clamped to the window. At 100 s with a window starting at 90 s, -30 lands on 90.
		session.Position = moved < earliest ? earliest : moved > edge ? edge : moved;
		this.Raise();
		return true;
	}

	public void PlayLive()
	{
		if (this.LiveEdge is { } edge) this.media.PlaybackSession.Position = edge;
		this.media.Play();
		this.Raise();
	}

	/// Tune in at a wall-clock moment that has been on the air. False when the
	/// window does not reach it, and the player goes only as far back as it
	/// got.
	public bool PlayFrom(DateTimeOffset at)
	{
		if (!this.Rewindable || this.LiveEdge is not { } edge || this.Earliest is not { } earliest) return false;
		// With the live edge at 3600 s, a moment 10 minutes ago is 3000 s.
		var wanted = edge - (DateTimeOffset.Now - at);
		var inside = wanted >= earliest;
		this.media.PlaybackSession.Position = inside ? wanted : earliest;
		this.media.Play();
		this.Raise();
		return inside;
	}

	/// How far behind the live edge the listener is; 0 at the air, otherwise
	/// the seconds back through the window.
	public int Behind => this.Rewindable && this.LiveEdge is { } edge
		? Math.Max(0, (int)(edge - this.media.PlaybackSession.Position).TotalSeconds)
		: 0;

	/// <summary>
	/// Up to 10 seconds behind still counts as live.
	/// </summary>
	public bool IsBehind => this.Rewindable && this.Behind >= LiveSlack;

	/// The wall-clock moment now being heard.
	public DateTimeOffset Hearing
		=> DateTimeOffset.Now - TimeSpan.FromSeconds(this.IsBehind ? this.Behind : 0);

	/// <summary>
	/// The live edge is the end of the last seekable range. The window starts at the start of the
	/// first.
	/// </summary>
	private TimeSpan? LiveEdge => this.closed ? null
		: this.media.PlaybackSession.GetSeekableRanges() is { Count: > 0 } ranges
		? ranges[^1].End : null;

	/// Where the window starts.
	private TimeSpan? Earliest => this.closed ? null
		: this.media.PlaybackSession.GetSeekableRanges() is { Count: > 0 } ranges ? ranges[0].Start : null;

	public void SetDisplay(string title, string artist)
	{
		var next = (title, artist);
		// An unchanged title and artist are not applied again.
		if (this.display == next) return;
		this.display = next;
		this.ApplyDisplay();
	}

	private void ApplyDisplay()
	{
		// Without an item, the display is kept and applied when Open makes the next item.
		if (this.item is null) return;
		var display = this.item.GetDisplayProperties();
		display.Type = Windows.Media.MediaPlaybackType.Music;
		display.MusicProperties.Title = this.display.title;
		display.MusicProperties.Artist = this.display.artist;
		display.MusicProperties.AlbumTitle = Stations.Name(this.Station);
		this.item.ApplyDisplayProperties(display);
	}

	private void Raise() => this.dispatcher.BeginInvoke(new Action(() =>
	{
		// Calls queued before Close can still run afterwards.
		if (this.closed) return;
		// Once playback has settled, the retry count starts over.
		if (this.IsPlaying && !this.IsConnecting) this.retries = 0;
		this.Changed?.Invoke();
	}));
}

/// The two stations, one player.
public static class Stations
{
	public const string SytaNex = "sytanex";
	public const string Escape = "escape";

	public static string Name(string station)
		=> station == Escape ? "Mushroom Escape" : "SytaNex";
}
