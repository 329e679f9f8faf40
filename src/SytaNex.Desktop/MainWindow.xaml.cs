/*
 * Main window of a radio player: it maps keyboard shortcuts and menu items onto shared player,
 * site and replay actions, and speaks each result through Announcer. Site changes and player
 * changes both funnel into UpdateStatus, which rebuilds the status line and refreshes the five
 * areas held by AllAreas, whose order gives the indexes used by GoArea, the shortcuts and menu
 * tags. Two dispatcher timers run on the UI thread: one polls for updates hourly, the other checks
 * the sleep deadline stored in sleepAt. On closing it saves window placement, shuts playback down
 * and hands the restartToUpdate flag to the updater.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SytaNex.Desktop;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        // Runs before the window is shown, so the manual startup location it may set takes effect
        // on the first display.
        RestorePlace();

        PreviewKeyDown += Window_PreviewKeyDown;
        Shared.Site.Changed += Site_Changed;
        Shared.Player.Changed += UpdateStatus;
        sleepTimer.Tick += (_, _) => CheckSleep();
        updateTimer.Tick += async (_, _) => await CheckForUpdate();
        Loaded += async (_, _) =>
        {
            UpdateSignIn();
            Listen.FocusFirst();
            // Site start is awaited before the hourly timer begins, and the first update check
            // runs right away instead of waiting an hour.
            await Shared.Site.StartAsync();
            updateTimer.Start();
            await CheckForUpdate();
        };
        Closing += Window_Closing;
    }

    private readonly DispatcherTimer updateTimer = new() { Interval = TimeSpan.FromHours(1) };
    /// <summary>
    /// The sleep deadline is only polled every 15 seconds, so playback can stop up to 15 seconds
    /// after the time announced.
    /// </summary>
    private readonly DispatcherTimer sleepTimer = new() { Interval = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// Null means no sleep timer; otherwise the wall-clock moment CheckSleep stops playback.
    /// </summary>
    private DateTimeOffset? sleepAt;
    /// <summary>
    /// Set only by the restart menu item just before Close, and read in Window_Closing to decide
    /// how the update is applied.
    /// </summary>
    private bool restartToUpdate;

    /// <summary>
    /// Order matters: index 0 to 4 matches Ctrl+1 to Ctrl+5, the menu tags, and the literal 3 and 4
    /// used for Tooting and Escape elsewhere.
    /// </summary>
    private IArea[] AllAreas =>
        new IArea[] { Listen, ScheduleArea, Replays, Tooting, Escape };

    private void GoArea(int index)
    {
        Areas.SelectedIndex = index;
        // Forces layout so the newly selected tab's content exists before FocusFirst tries to
        // focus inside it.
        Areas.UpdateLayout();
        AllAreas[index].FocusFirst();
    }

    private void SwitchPart()
    {
        // F6 toggles between the tab header and its content: when focus is somewhere inside the
        // content, it moves back to the tab header.
        if (Areas.SelectedItem is TabItem { IsKeyboardFocused: false } tab)
        {
            if (Areas.SelectedContent is UIElement content && content.IsKeyboardFocusWithin)
            {
                tab.Focus();
                return;
            }
        }
        // Math.Max guards against SelectedIndex being -1 when no tab is selected.
        AllAreas[Math.Max(0, Areas.SelectedIndex)].FocusFirst();
    }

    private void Areas_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores SelectionChanged events bubbling up from lists inside the areas; only a switch
        // of the outer tabs to index 3 refreshes Tooting.
        if (e.Source != Areas || Areas.SelectedIndex != 3) return;
        _ = Tooting.RefreshAsync();
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // With Alt held the key arrives as Key.System and the real key is in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var modifiers = Keyboard.Modifiers;
        // Exact match, so Ctrl+Shift+B is not taken as Ctrl+B; it reaches the ctrlShift branch
        // instead.
        var ctrl = modifiers == ModifierKeys.Control;
        var ctrlShift = modifiers == (ModifierKeys.Control | ModifierKeys.Shift);
        var handled = true;

        if (ctrl && key >= Key.D1 && key <= Key.D5)
        {
            // Key.D1 to Key.D5 are consecutive, so Ctrl+1 gives index 0 and Ctrl+5 gives index 4.
            GoArea(key - Key.D1);
        }
        else if (ctrl && key == Key.P)
        {
            PlayPause();
        }
        else if (ctrl && key == Key.M)
        {
            PlayStation(Stations.SytaNex);
        }
        else if (ctrl && key == Key.E)
        {
            PlayStation(Stations.Escape);
        }
        else if (ctrl && key == Key.B)
        {
            Skip(-30);
        }
        else if (ctrl && key == Key.F)
        {
            Skip(30);
        }
        else if (ctrl && key == Key.L)
        {
            PlayLive();
        }
        else if (ctrlShift && key == Key.B)
        {
            StartOfShow();
        }
        else if (ctrl && key == Key.Up)
        {
            ChangeVolume(0.1);
        }
        else if (ctrl && key == Key.Down)
        {
            ChangeVolume(-0.1);
        }
        else if (ctrl && key == Key.T)
        {
            ShowSleep();
        }
        else if (ctrl && key == Key.G)
        {
            GetInTouch();
        }
        else if (ctrl && key == Key.N)
        {
            NewPost();
        }
        else if (ctrl && key == Key.OemComma)
        {
            ShowSettings();
        }
        else if (modifiers == ModifierKeys.None && key == Key.F1)
        {
            ShowKeys();
        }
        else if (modifiers == ModifierKeys.None && key == Key.F2)
        {
            WhatsPlaying();
        }
        else if (modifiers == ModifierKeys.None && key == Key.F5)
        {
            _ = Refresh();
        }
        else if (modifiers == ModifierKeys.None && key == Key.F6)
        {
            SwitchPart();
        }
        else
        {
            handled = false;
        }

        // Only recognised shortcuts are marked handled; every other key passes on to the focused
        // control.
        e.Handled = handled;
    }

    private void PlayStation(string station)
    {
        Shared.Play(station);
        // Escape opens area 4, anything else area 0, the Listen area.
        GoArea(station == Stations.Escape ? 4 : 0);
    }

    public void PlayPause()
    {
        // While a replay holds the keys, play/pause acts on the replay and never on the live
        // stream.
        if (Replays.HasKeys)
        {
            Replays.TogglePlay();
            return;
        }
        var player = Shared.Player;
        if (player.IsPlaying)
        {
            player.Pause();
        }
        else if (player.Rewindable && player.Behind > 0)
        {
            player.TogglePlay(); // resume where it paused
        }
        else
        {
            // Not rewindable, or paused at live: start the station afresh.
            Shared.Play(player.Station);
        }
    }

    public void Skip(int seconds)
    {
        if (Replays.HasKeys)
        {
            Replays.Skip(seconds);
            return;
        }
        var player = Shared.Player;
        if (!player.Rewindable)
        {
            Announcer.Say("This stream can't go back or forward.");
            return;
        }
        // Skip returns false at either end of the buffer; the sign of seconds picks which end was
        // hit.
        if (!player.Skip(seconds))
        {
            Announcer.Say(seconds < 0 ? "That's as far back as it goes: four hours." : "You're at live.");
            return;
        }
        Announcer.Say(player.IsBehind ? Site.Duration(player.Behind) + " behind live." : "Live.");
    }

    public void PlayLive()
    {
        if (!Shared.Player.IsPlaying)
        {
            // When stopped, starting the station again lands at live; when playing, the player
            // jumps forward within its own buffer.
            Shared.Play(Shared.Player.Station); // back to live
        }
        else
        {
            Shared.Player.PlayLive();
        }
        Announcer.Say("Live.");
    }

    // Back to where the show you're hearing began.
    public void StartOfShow()
    {
        var player = Shared.Player;
        if (!player.Rewindable || !player.IsPlaying)
        {
            Announcer.Say("Play the station first.");
            return;
        }
        // For Escape the target is three seconds before the current title's start; for other
        // stations it is the time the show heard at player.Hearing aired. Either lookup may find
        // nothing, giving null.
        var show = player.Station == Stations.Escape
            ? Shared.Site.EscapeTitleAt(player.Hearing) is { } title
                ? (title.Title, title.Start - TimeSpan.FromSeconds(3)) // the cut's start
                : ((string, DateTimeOffset)?)null
            : Shared.Site.ShowAt(player.Hearing) is var (played, aired)
                ? (played.Title, aired)
                : ((string, DateTimeOffset)?)null;
        if (show is null)
        {
            Announcer.Say("There's no show to go back to the start of: the Mushroom Pot is playing.");
            return;
        }
        // PlayFrom returns false when the start is beyond the rewind buffer, and the message says
        // so.
        Announcer.Say(player.PlayFrom(show.Value.Item2)
            ? "The start of " + show.Value.Item1 + "."
            : show.Value.Item1 + " began more than four hours ago, so this is as far back as it goes.");
    }

    private void ChangeVolume(double by)
    {
        // Any limits on the volume are left to the player's setter; the spoken percentage is read
        // back after the change, so it reports the value actually set.
        Shared.Player.Volume += by;
        Announcer.Say($"Volume {Math.Round(Shared.Player.Volume * 100)} percent.");
        Listen.ShowVolume();
    }

    public void WhatsPlaying()
    {
        var site = Shared.Site;
        // Until the site has loaded, the site's problem text is spoken, or a waiting message if
        // there is none.
        if (site.Now is not { } now)
        {
            Announcer.Say(site.Problem ?? "Finding out what's on.");
            return;
        }
        var player = Shared.Player;
        var station = player.Station;
        var (title, song) = Site.Describe(now, station);
        // Playing means the player is on this station; On means it is only selected.
        var text = $"{(player.IsPlayingStation(station) ? "Playing" : "On")} {Stations.Name(station)}: {title}.";
        if (song != null) text += " Song: " + song + ".";
        if (station == Stations.SytaNex && site.ShowAt(DateTimeOffset.Now) is var (show, started))
        {
            // Time left is the slot length minus time since the show started: a 60-minute slot
            // that started 40 minutes ago leaves 20 minutes.
            var left = show.Next.End - show.Next.Start - (DateTimeOffset.Now - started);
            if (left > TimeSpan.Zero) text += $" {Site.Duration((int)left.TotalSeconds)} left of {show.Title}.";
        }
        if (player.IsBehind) text += " You're " + Site.Duration(player.Behind) + " behind live.";
        Announcer.Say(text);
    }

    // before is what was on, for saying what has changed.
    private void Site_Changed(NowPlaying? before)
    {
        if (Shared.Site.Now is { } now)
        {
            var player = Shared.Player;
            // When nothing plays, changes are described for Stations.SytaNex.
            var station = player.IsPlaying ? player.Station : Stations.SytaNex;
            // Announces only with a previous state to compare against, the setting on, the player
            // at live and no replay playing, so nothing is spoken about items the listener isn't
            // hearing yet.
            if (before != null && Store.Settings.AnnounceSongs && !player.IsBehind && !Replays.IsPlaying
                && Site.Describe(before, station) is var (was, song))
            {
                var (playing, newSong) = Site.Describe(now, station);
                var say = new List<string>();
                if (playing != was) say.Add($"Now on {Stations.Name(station)}: {playing}.");
                if (newSong != null && newSong != song) say.Add("Song: " + newSong + ".");
                if (say.Count > 0) Announcer.Say(string.Join(" ", say));
            }
            // With a second line, it becomes the main display text and the name goes under it;
            // without one, the name is shown over the station name.
            var (name, lineTwo) = Site.Describe(now, player.Station);
            player.SetDisplay(lineTwo ?? name, lineTwo == null ? Stations.Name(player.Station) : name);
        }
        Listen.Update();
        Escape.Update();
        ScheduleArea.Update();
        Replays.UpdateAvailable();
        UpdateStatus();
    }

    private void UpdateStatus()
    {
        var player = Shared.Player;
        // A site problem replaces the whole player description; connecting takes precedence over
        // stopped and playing.
        var text = Shared.Site.Problem
            ?? (player.IsConnecting ? "Connecting to " + Stations.Name(player.Station) + "…"
                : !player.IsPlaying ? "Stopped"
                : "Playing " + Stations.Name(player.Station) + (player.IsBehind ? ", " + Site.Duration(player.Behind) + " behind live" : ""));
        if (sleepAt is { } ends) text += $". Sleep timer: stops at {ends.ToLocalTime():t}";
        StatusText.Text = text;
        PlayPauseItem.Header = player.IsPlaying ? "_Pause" : "_Play";
        AutomationProperties.SetName(PlayPauseItem, player.IsPlaying ? "Pause Ctrl+P" : "Play Ctrl+P");
        Listen.UpdatePlayer();
        Escape.UpdatePlayer();
    }

    public string SleepText => sleepAt is { } ends ? $"Sleep timer: stops at {ends.ToLocalTime():t}" : "Sleep timer: off";

    public void ShowSleep()
    {
        var sleep = new SleepWindow(sleepAt) { Owner = this };
        if (sleep.ShowDialog() != true) return;
        // The dialog returns -1 for end of show and 0 for off; any other value is minutes from
        // now.
        sleepAt = sleep.Minutes switch
        {
            -1 when Shared.Site.ShowAt(Shared.Player.Hearing) is var (show, began) => began + (show.Next.End - show.Next.Start) + (DateTimeOffset.Now - Shared.Player.Hearing),
            -1 => null,
            0 => null,
            var minutes => DateTimeOffset.Now.AddMinutes(minutes),
        };
        if (sleep.Minutes == -1 && sleepAt == null)
        {
            Announcer.Say("No show is on, so there's no end of show to stop at.");
        }
        else if (sleepAt is { } stopsAt)
        {
            sleepTimer.Start();
            Announcer.Say($"Sleep timer on. Playback stops at {stopsAt.ToLocalTime():t}.");
        }
        else
        {
            sleepTimer.Stop();
            Announcer.Say("Sleep timer off.");
        }
        UpdateStatus();
    }

    private void CheckSleep()
    {
        // Does nothing until the deadline passes; then clears it and stops the timer before
        // stopping playback, so it fires only once.
        if (sleepAt is not { } ends || DateTimeOffset.Now < ends) return;
        sleepAt = null;
        sleepTimer.Stop();
        Shared.Player.Stop();
        Replays.Pause();
        Announcer.Say("Sleep timer finished.");
        UpdateStatus();
    }

    public void GetInTouch()
    {
        var sytanex = Shared.Site.Now?.Sytanex;
        // Messaging needs both a presenter and CanMessage being true; the reply differs when the
        // on-air type is Pot.
        if (sytanex?.Presenter is not { } presenter || sytanex.CanMessage != true)
        {
            Announcer.Say(sytanex?.Type == OnAirType.Pot
                ? "The Mushroom Pot is playing, so there's no presenter to message just now."
                : "There's no presenter to message just now.");
            return;
        }
        new MessageWindow(presenter, ListenerMessage.OnAir) { Owner = this }.ShowDialog();
    }

    private void NewPost()
    {
        // Switches to the Tooting area first so the new post opens where the user can see it.
        GoArea(3);
        Tooting.StartPost("");
    }

    private async Task Refresh()
    {
        await Shared.Site.RefreshAsync();
        // Besides the site, only the visible area is refreshed: Tooting at index 3, Replays at
        // index 2.
        if (Areas.SelectedIndex == 3) await Tooting.RefreshAsync();
        else if (Areas.SelectedIndex == 2) await Replays.RefreshAsync();
        Announcer.Say(Shared.Site.Problem ?? "Up to date.");
    }

    private void ShowSettings()
    {
        new SettingsWindow { Owner = this }.ShowDialog();
        // Settings may have changed the sign-in, so the menu and posts are refreshed after the
        // dialog closes.
        UpdateSignIn();
        _ = Tooting.RefreshAsync();
    }

    private void ShowKeys()
    {
        new KeysWindow { Owner = this }.ShowDialog();
    }

    public void UpdateSignIn()
    {
        // A missing sign-in counts as signed out; exactly one of the two menu items shows.
        var signedIn = Store.Settings.SignIn?.SignedIn == true;
        SignInItem.Visibility = signedIn ? Visibility.Collapsed : Visibility.Visible;
        SignOutItem.Visibility = signedIn ? Visibility.Visible : Visibility.Collapsed;
        Tooting.UpdateSignIn();
    }

    private async Task CheckForUpdate()
    {
        // Null means no newer version; the notice overwrites the status line until the next
        // UpdateStatus.
        if (await Updates.CheckAsync() is { } version)
        {
            StatusText.Text = "Version " + version + " is ready: it takes over when you close SytaNex, or now with Restart to update in the Help menu.";
        }
    }

    // Only onto a screen that's still there: the monitors may differ on the next start.
    private void RestorePlace()
    {
        if (Store.Settings.Window is not { } place) return;
        var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
        // Restores nothing when the saved rectangle misses the whole virtual screen, so the window
        // keeps its default placement.
        if (!screen.IntersectsWith(new Rect(place.Left, place.Top, place.Width, place.Height))) return;
        WindowStartupLocation = WindowStartupLocation.Manual;
        (Left, Top, Width, Height) = (place.Left, place.Top, place.Width, place.Height);
        // Bounds are set first so that un-maximizing later returns to the saved size.
        if (place.Maximized) WindowState = WindowState.Maximized;
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // Maximized or minimized windows report their normal-size rectangle through RestoreBounds.
        var bounds = WindowState == WindowState.Normal
            ? new Rect(Left, Top, Width, Height) : RestoreBounds; // normal size, even maximized
        Store.Settings.Window = new WindowPlace(bounds.Left, bounds.Top, bounds.Width, bounds.Height,
            WindowState == WindowState.Maximized);
        // Placement is saved before playback is shut down and before the updater acts on exit.
        Store.Save();
        Shared.Player.Stop();
        Shared.Player.Close();
        Replays.Close();
        // The flag chooses between applying the update quietly on exit and restarting into it.
        Updates.ApplyOnExit(restartToUpdate);
    }

    // Menu handlers.
    private void Settings_Click(object sender, RoutedEventArgs e) => ShowSettings();
    private void Exit_Click(object sender, RoutedEventArgs e) => Close();
    private void PlayPause_Click(object sender, RoutedEventArgs e) => PlayPause();
    private void PlaySytaNex_Click(object sender, RoutedEventArgs e) => PlayStation(Stations.SytaNex);
    private void PlayEscape_Click(object sender, RoutedEventArgs e) => PlayStation(Stations.Escape);
    private void Back_Click(object sender, RoutedEventArgs e) => Skip(-30);
    private void Forward_Click(object sender, RoutedEventArgs e) => Skip(30);
    private void Live_Click(object sender, RoutedEventArgs e) => PlayLive();
    private void StartOfShow_Click(object sender, RoutedEventArgs e) => StartOfShow();
    private void VolumeUp_Click(object sender, RoutedEventArgs e) => ChangeVolume(0.1);
    private void VolumeDown_Click(object sender, RoutedEventArgs e) => ChangeVolume(-0.1);
    private void Sleep_Click(object sender, RoutedEventArgs e) => ShowSleep();
    private void WhatsPlaying_Click(object sender, RoutedEventArgs e) => WhatsPlaying();
    private void GetInTouch_Click(object sender, RoutedEventArgs e) => GetInTouch();
    /// <summary>
    /// Each menu item's Tag holds the area index as text, parsed here for GoArea.
    /// </summary>
    private void GoArea_Click(object sender, RoutedEventArgs e) => GoArea(int.Parse((string)((MenuItem)sender).Tag!));
    private void Refresh_Click(object sender, RoutedEventArgs e) => _ = Refresh();
    private void NewPost_Click(object sender, RoutedEventArgs e) => NewPost();
    private void Reply_Click(object sender, RoutedEventArgs e) { GoArea(3); Tooting.ReplyToSelected(); }
    private void Boost_Click(object sender, RoutedEventArgs e) { GoArea(3); Tooting.BoostSelected(); }
    private void Favourite_Click(object sender, RoutedEventArgs e) { GoArea(3); Tooting.FavouriteSelected(); }
    private void Open_Click(object sender, RoutedEventArgs e) { GoArea(3); Tooting.OpenSelected(); }
    private void SignIn_Click(object sender, RoutedEventArgs e) => _ = Tooting.SignInAsync();
    private async void SignOut_Click(object sender, RoutedEventArgs e)
    {
        if (Store.Settings.SignIn is { } account)
        {
            // Network failures and timeouts are ignored, so the local sign-in is cleared even when
            // the server can't be reached.
            try { await Shared.Mastodon.SignOutAsync(account); }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { }
        }
        Store.Settings.SignIn = null;
        Store.Save();
        UpdateSignIn();
        Announcer.Say("Signed out of Mastodon.");
    }
    private void Keys_Click(object sender, RoutedEventArgs e) => ShowKeys();
    private void Help_Click(object sender, RoutedEventArgs e) => new HelpWindow { Owner = this }.ShowDialog();
    private void Report_Click(object sender, RoutedEventArgs e) => new MessageWindow(null, ListenerMessage.ToApp) { Owner = this }.ShowDialog();
    private void RestartToUpdate_Click(object sender, RoutedEventArgs e)
    {
        // Without a downloaded update there is nothing to restart into, so the window stays open.
        if (Updates.Ready == null)
        {
            MessageBox.Show(this, "There's no new version waiting. SytaNex checks every hour.", "Restart to update");
            return;
        }
        restartToUpdate = true;
        // Close runs Window_Closing, which passes the flag set just before to the updater.
        Close();
    }
    private void About_Click(object sender, RoutedEventArgs e) =>
        MessageBox.Show(this, "SytaNex for Windows, version " + Updates.Running + ".\n\n© SytaNex. Made by Robin Vale.", "About SytaNex");
}
