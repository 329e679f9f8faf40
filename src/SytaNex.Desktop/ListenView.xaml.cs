/*
 * Shows what is on air on SytaNex, along with player controls for that station. Update builds the
 * on-air text and the presenter buttons from Shared.Site, then calls UpdatePlayer. UpdatePlayer
 * shows Shared.Player's state only while the player is tuned to SytaNex. The click handlers pass
 * their work on to the hosting MainWindow. The settingVolume flag stops ShowVolume's own slider
 * change from being written back to the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SytaNex.Desktop;

public partial class ListenView : UserControl, IArea
{
	bool settingVolume = false;

	/// <summary>
	/// The click handlers depend on this, so the view must be hosted in a MainWindow.
	/// </summary>
	MainWindow Main => (MainWindow)Window.GetWindow(this);

	public ListenView()
	{
		InitializeComponent();
		ShowVolume();
	}
	
	public void FocusFirst() => OnAirText.Focus();

	public void ShowVolume()
	{
		settingVolume = true;
		// The player's volume is on a scale 100 times smaller than the slider's, so for example
		// 0.456 becomes 46.
		VolumeSlider.Value = Math.Round(Shared.Player.Volume * 100);
		settingVolume = false;
	}

	public void Update()
	{
		var site = Shared.Site;
		var now = site.Now?.Sytanex;
		// With no on-air data, this returns early, which leaves the buttons and the player line as
		// they were.
		if (now == null) { ReadOnlyText.Set(OnAirText, "On air now", site.Problem ?? "Finding out what's on…"); return; }
		var lines = new List<string>();
		switch (now.Type)
		{
			case OnAirType.Show:
				if (now.Show != null)
				{
					lines.Add($"{now.Show.Title}, {Site.KindText(now.Show.Kind)}");
					// A guest-hosted show gives two lines, such as "Title, kind" followed by "With
					// Name (guest host)".
					if (now.Presenter != null) lines.Add($"With {now.Presenter.Name}{(now.Show.GuestHost ? " (guest host)" : "")}");
				}
				else lines.Add("Music");
				break;
			case OnAirType.Dj:
				if (now.Presenter != null) lines.Add($"{now.Presenter.Name} is on air");
				else lines.Add("Music");
				break;
			case OnAirType.Pot:
				lines.Add("The Mushroom Pot");
				break;
			default:
				lines.Add("Music");
				break;
		}
		if (now.Song != null) lines.Add("Playing: " + now.Song);
		if (site.Problem != null) lines.Add(site.Problem);
		ReadOnlyText.Set(OnAirText, "On air now", string.Join(Environment.NewLine, lines));
		var presenter = now.Presenter;
		var messageable = presenter != null && now.CanMessage;
		ContactButton.Visibility = messageable ? Visibility.Visible : Visibility.Collapsed;
		ContactButton.Content = messageable ? $"Get in touch with {presenter!.Name}" : "Get in touch";
		// The Toot button is hidden during the Mushroom Pot even when the presenter has a Mastodon
		// handle. The labels are set even while their buttons are hidden, and a button is visible
		// only when there is a presenter.
		TootButton.Visibility = (presenter?.Mastodon != null && now.Type != OnAirType.Pot) ? Visibility.Visible : Visibility.Collapsed;
		TootButton.Content = $"Toot {presenter?.Name}";
		PageButton.Visibility = presenter?.Page != null ? Visibility.Visible : Visibility.Collapsed;
		PageButton.Content = $"{presenter?.Name}'s web page";
		UpdatePlayer();
	}

	public void UpdatePlayer()
	{
		var player = Shared.Player;
		var mine = player.Station == Stations.SytaNex;
		var playing = mine && player.IsPlaying;
		PlayButton.Content = playing ? "Pause SytaNex" : "Play SytaNex";
		// Back, forward and start of show need SytaNex to be the current station and rewindable,
		// and it must be either playing or paused behind live.
		var hasBack = (mine && player.Rewindable && (player.IsPlaying || player.Behind > 0));
		BackButton.IsEnabled = ForwardButton.IsEnabled = StartButton.IsEnabled = hasBack;
		LiveButton.IsEnabled = mine && player.IsBehind;
		// On SytaNex the show is looked up at the time being heard, which may be behind live.
		// Otherwise the current clock time is used.
		var show = Shared.Site.ShowAt(mine ? player.Hearing : DateTimeOffset.Now);
		StartButton.Content = show == null ? "Start of this show" : $"Start of {show.Value.Item1.Title}";
		if (Window.GetWindow(this) is MainWindow main) SleepButton.Content = main.SleepText;
		// Being behind live takes priority over the connecting message.
		BehindText.Text =
			mine && player.IsBehind ? $"You're listening {Site.Duration(player.Behind)} behind live, so what's on now isn't what you're hearing."
				: mine && player.IsConnecting ? "Connecting…"
				: "";
	}

	void Play_Click(object sender, RoutedEventArgs e)
	{
		var player = Shared.Player;
		// If SytaNex is current and either playing or paused behind live, this toggles play and
		// pause. Otherwise it starts the station afresh.
		if (player.Station == Stations.SytaNex && (player.IsPlaying || player.Behind > 0)) { Main.PlayPause(); return; }
		Shared.Play(Stations.SytaNex);
	}

	void Back_Click(object sender, RoutedEventArgs e) => Main.Skip(-30);
	void Forward_Click(object sender, RoutedEventArgs e) => Main.Skip(30);
	void Live_Click(object sender, RoutedEventArgs e) => Main.PlayLive();
	void Start_Click(object sender, RoutedEventArgs e) => Main.StartOfShow();
	void Sleep_Click(object sender, RoutedEventArgs e) => Main.ShowSleep();

	void Contact_Click(object sender, RoutedEventArgs e) => Main.GetInTouch();

	void Toot_Click(object sender, RoutedEventArgs e)
	{
		// Starts a post addressed to the presenter, such as "@name " with a trailing space ready
		// for typing.
		if (Shared.Site.Now?.Sytanex.Presenter is { Mastodon: { } handle }) Main.Tooting.StartPost(handle + " ");
	}

	void Page_Click(object sender, RoutedEventArgs e)
	{
		if (Shared.Site.Now?.Sytanex.Presenter?.Page is { } page) Shared.OpenInBrowser(page);
	}

	void Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
	{
		// Skips changes that ShowVolume makes itself, and values set before the control has
		// loaded.
		if (settingVolume || !IsLoaded) return;
		Shared.Player.Volume = VolumeSlider.Value / 100;
		// The volume is put in the slider's automation item status for screen reader users.
		System.Windows.Automation.AutomationProperties.SetItemStatus(VolumeSlider, $"{VolumeSlider.Value:0} percent");
	}
}
