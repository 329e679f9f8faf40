/*
 * Lists the station's replays and plays the chosen one, either from its own recording through
 * ReplayAudio or through a Mixcloud widget page hosted in WebView2. The list comes from the site
 * client, and Arrange orders it by presenter or by day according to saved settings. Open resets
 * the per-show state and chooses the playback path. Both paths report playback through OnState,
 * which saves the listener's position and refreshes the controls. Scripts reach the widget only
 * after EnsureWeb has run, and Shared.AudioStarted pauses the replay when live audio begins.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;

namespace SytaNex.Desktop;

public partial class ReplaysView : UserControl, IArea
{
    /// <summary>
    /// Seconds. Here is an example of how they apply: in a 3600-second show, a position of 20 saves
    /// as 0 because it is under 30. A position of 3550 also saves as 0 because it is at or past
    /// 3600 − 60 = 3540. A position of 1200 is kept.
    /// </summary>
    private const int ShortestKept = 30, FinishedWithin = 60;

    private IReadOnlyList<Presenter> all = [];
    private Entry? open;
    private ReplayAudio? own;
    /// <summary>
    /// webReady means EnsureWeb finished and loaded means the list was fetched. heardOnce becomes
    /// true the first time this show actually plays. Skipping and position saving wait for
    /// heardOnce.
    /// </summary>
    private bool webReady, ready, failed, playing, heardOnce, loaded;
    /// <summary>
    /// All values are in seconds. resumeAt is the saved position offered by the Play button, and it
    /// is cleared once it has been used or declined.
    /// </summary>
    private int position, duration, resumeAt;
    /// <summary>
    /// Set when the listener uses the replay controls, and cleared when live audio starts.
    /// </summary>
    private bool hasKeys;

    /// <summary>
    /// Virtual host name that EnsureWeb maps to the local folder holding player.html.
    /// </summary>
    private const string PlayerHost = "player.sytanex.example";

    /// <summary>
    /// The page reads the feed from its query string and loads the widget. It posts 'ready',
    /// 'failed', 'state' and 'refused' messages. Progress is reported at most once per 5-second
    /// step. playFrom on a paused widget stores the target and starts playback, and the jump is
    /// skipped if it lands within 30 seconds of where playback already is.
    /// </summary>
    private const string PlayerPage = """
        <!doctype html><html lang="en"><head><meta charset="utf-8"><title>Mixcloud player</title>
        <style>html,body{margin:0;background:#fff}iframe{width:100%;height:120px;border:0}</style>
        <script src="https://widget.mixcloud.com/media/js/widgetApi.js"></script></head>
        <body><iframe id="f" title="Mixcloud player" allow="autoplay; encrypted-media"></iframe>
        <script>
        const feed = new URLSearchParams(location.search).get('feed');
        document.getElementById('f').src = 'https://www.mixcloud.com/widget/iframe/?feed=' + encodeURIComponent(feed) + '&hide_cover=1&light=1';
        let widget = null, playing = false, position = 0, duration = 0, goingTo = null;
        const send = m => chrome.webview.postMessage(m);
        const report = () => send({ type: 'state', playing, position: Math.round(goingTo ?? position), duration: Math.round(duration) });
        (async () => {
          try { widget = Mixcloud.PlayerWidget(document.getElementById('f')); await widget.ready; }
          catch (e) { send({ type: 'failed' }); return; }
          widget.events.play.on(() => { playing = true; report(); });
          widget.events.pause.on(() => { playing = false; report(); });
          widget.events.ended.on(() => { playing = false; report(); });
          let last = -1;
          widget.events.progress.on((p, d) => {
            position = p; duration = d;
            // A jump made before the audio is moving can be lost, so it's made once it is.
            if (goingTo !== null && p > 0) {
              const to = goingTo; goingTo = null;
              if (Math.abs(p - to) > 30) widget.seek(to).then(ok => { if (!ok) send({ type: 'refused' }); });
            }
            if (Math.floor(p / 5) !== last) { last = Math.floor(p / 5); report(); }
          });
          duration = await widget.getDuration();
          send({ type: 'ready', duration: Math.round(duration) });
        })();
        window.player = {
          toggle() { if (widget) widget.togglePlay(); },
          pause() { if (widget) widget.pause(); },
          async skip(s) { if (!widget) return; const p = await widget.getPosition(); widget.seek(Math.max(0, p + s)); },
          async playFrom(s) {
            if (!widget) return;
            if (s <= 0) { goingTo = null; if (position > 0) await widget.seek(0); if (!playing) widget.play(); return; }
            goingTo = s; if (playing) { goingTo = null; widget.seek(s); } else widget.play();
          }
        };
        </script></body></html>
        """;

    public ReplaysView()
    {
        InitializeComponent();
        // The index combines both settings: 0 is by presenter, 1 is by presenter oldest first, 2
        // is by date, and 3 is by date oldest first. SortBox_SelectionChanged decodes it the same
        // way.
        SortBox.SelectedIndex = (Store.Settings.ReplaySort == ReplaySort.ByDate ? 2 : 0)
            + (Store.Settings.ReplayOldestFirst ? 1 : 0);
        // Volume is only passed to a recording; the widget is not told.
        Shared.Player.VolumeChanged += volume => own?.SetVolume(volume);
        // Starting live audio pauses the replay and drops hasKeys, so HasKeys then depends only on
        // playing.
        Shared.AudioStarted += what => { if (what == "live") { hasKeys = false; if (playing) Pause(); } };
    }

    private MainWindow Main => (MainWindow)Window.GetWindow(this)!;
    public bool IsPlaying => playing;
    /// <summary>
    /// True only when a show is open and ready, and it is either playing or the listener has used
    /// its controls.
    /// </summary>
    public bool HasKeys => open is not null && ready && (playing || hasKeys);

    public void FocusFirst()
    {
        // The load is started but not awaited, so on the first visit the list is usually still
        // empty and the heading takes focus.
        if (!loaded) _ = RefreshAsync();
        if (ShowList.Items.Count == 0) { ShowsHeading.Focus(); return; }
        if (ShowList.SelectedIndex < 0) ShowList.SelectedIndex = 0;
        // Forces container generation so that ContainerFromIndex can return the item to focus.
        ShowList.UpdateLayout();
        (ShowList.ItemContainerGenerator.ContainerFromIndex(ShowList.SelectedIndex) as ListBoxItem)?.Focus();
    }

    public void UpdateAvailable()
    {
        // Only replaces the heading when the station reports replays as off or unavailable and
        // nothing is listed.
        if (Shared.Site.Station?.App is { Replays: false } or { ReplaysAvailable: false }
            && ShowList.Items.Count == 0)
            ShowsHeading.Text = "Listen Again: there are no shows on Mixcloud just now.";
    }

    public async Task RefreshAsync()
    {
        try
        {
            // Only the listed network and JSON errors are caught. On failure loaded stays false,
            // so the next FocusFirst or OpenShow tries again.
            all = await Shared.Site.Client.GetReplaysAsync();
            Arrange();
            loaded = true;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
        {
            ShowsHeading.Text = "Listen Again couldn't be loaded. Check your connection; F5 tries again.";
        }
    }

    private void Arrange()
    {
        var oldest = Store.Settings.ReplayOldestFirst;
        // The selected replay's URL is remembered so the same show stays selected after
        // re-ordering.
        var keep = (ShowList.SelectedItem as Entry)?.Replay.Url;
        List<Entry> entries;
        if (Store.Settings.ReplaySort == ReplaySort.ByDate)
        {
            var today = DateOnly.FromDateTime(DateTime.Now);
            // Each show in a day is mapped back to its Presenter by matching the presenter id
            // within all.
            entries = [.. ReplayOrdering.ByDay(all, oldest, TimeZoneInfo.Local)
                .SelectMany(day => day.Shows.Select(s => new Entry(
                    all.First(p => p.Id == s.PresenterId), s.Presenters, s.Replay,
                    $"{ReplayOrdering.DayName(day.Day, today)}: {s.Replay.Title}, with {s.Presenters}")))];
        }
        else
            entries = [.. ReplayOrdering.ByPresenter(all, oldest)
                .SelectMany(p => p.Replays.Select(r => new Entry(p, p.Name, r,
                    $"{p.Name}: {r.Title}, {r.Aired.ToLocalTime():dddd d MMMM}")))];

        ShowList.ItemsSource = entries;
        // If the kept URL isn't found, FindIndex gives −1 and Math.Max selects the first entry
        // instead.
        ShowList.SelectedIndex = entries.Count == 0 ? -1 : Math.Max(0, entries.FindIndex(e => e.Replay.Url == keep));
        ShowsHeading.Text = entries.Count > 0
            ? "Listen Again" : "Listen Again: there are no shows on Mixcloud just now.";
    }

    private void SortBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The index is −1 while the selection is being cleared, and nothing is changed then.
        if (SortBox.SelectedIndex < 0) return;
        Store.Settings.ReplaySort = SortBox.SelectedIndex >= 2 ? ReplaySort.ByDate : ReplaySort.ByPresenter;
        Store.Settings.ReplayOldestFirst = SortBox.SelectedIndex % 2 == 1;
        Store.Save();
        // The constructor's initial selection raises this event before the view is loaded, so
        // Arrange waits for RefreshAsync.
        if (IsLoaded) Arrange();
    }

    public async void OpenShow(ScheduledShow show)
    {
        Main.Areas.SelectedIndex = 2;
        if (!loaded) await RefreshAsync();
        // A show matches by its scheduled id or by its replay URL.
        var entry = ShowList.Items.Cast<Entry>().FirstOrDefault(e =>
            e.Replay.Show == show.Id || e.Replay.Url == show.Replay);
        if (entry is null)
        {
            Announcer.Say(show.Title + " isn't on Mixcloud at the moment.");
            FocusFirst();
            return;
        }
        ShowList.SelectedItem = entry;
        await Open(entry);
    }

    /// <summary>Opens a replay in the player, from where the listener left off: its own recording
    /// when there is one, otherwise Mixcloud's player.</summary>
    private async Task Open(Entry entry)
    {
        // Pause runs before Close, while own still points at the old recording; otherwise a
        // recording would be closed and the widget told to pause instead.
        Pause();
        Close();
        open = entry;
        ready = failed = playing = heardOnce = false;
        position = duration = 0;
        // Zero when no position was saved for this URL.
        resumeAt = Store.Settings.ReplayPositions.GetValueOrDefault(entry.Replay.Url);
        PlayerHeading.Text = $"{entry.Replay.Title}, with {entry.Presenters}";
        ContactButton.Content = "Get in touch with " + entry.Presenter.Name;
        ContactButton.Visibility = entry.Presenter.CanMessage ? Visibility.Visible : Visibility.Collapsed;
        UpdateControls();
        // With a recording, ReplayAudio's first callback supplies the length and marks the player
        // ready. Its state and failure callbacks share the widget's handlers.
        if (RecordingFor(entry) is { } recording)
            own = new ReplayAudio(recording, Dispatcher,
                length => { ready = true; duration = length; UpdateControls(); }, OnState, FailUnderAudio);
        else
        {
            try
            {
                await EnsureWeb();
                // Navigation only starts loading the page, and readiness arrives later as a
                // 'ready' message.
                Web.CoreWebView2.Navigate($"https://{PlayerHost}/player.html?feed=" + Uri.EscapeDataString(entry.Replay.Url));
            }
            catch (Exception e) when (e is WebView2RuntimeNotFoundException or COMException) { FailUnderAudio(); }
        }
        PlayButton.Focus();
    }

    /// <summary>The scheduled show's own recording of this replay, if there is one; otherwise the
    /// replay's.</summary>
    private static string? RecordingFor(Entry entry) =>
        Shared.Site.Schedule?.Shows.FirstOrDefault(s => s.Id == entry.Replay.Show)?.ReplayAudio
        ?? entry.Replay.Audio;

    private async Task EnsureWeb()
    {
        if (webReady) return;
        // WebView2 user data lives in the local application data folder, and the player page is
        // written beneath it.
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SytaNex", "WebView2");
        // Lets the page's widget.play() start audio without a click inside the page, as playFrom
        // relies on.
        var args = new CoreWebView2EnvironmentOptions("--autoplay-policy=no-user-gesture-required");
        var env = await CoreWebView2Environment.CreateAsync(null, folder, args);
        await Web.EnsureCoreWebView2Async(env);

        var pages = Path.Combine(folder, "player");
        Directory.CreateDirectory(pages);
        // The page is rewritten on every full setup, so the embedded copy is always the one
        // served.
        await File.WriteAllTextAsync(Path.Combine(pages, "player.html"), PlayerPage);
        // Deny keeps the mapped host's files from being loaded by pages of other origins.
        Web.CoreWebView2.SetVirtualHostNameToFolderMapping(
            PlayerHost, pages, CoreWebView2HostResourceAccessKind.Deny);

        var settings = Web.CoreWebView2.Settings;
        settings.AreDefaultContextMenusEnabled = false;
        settings.AreDevToolsEnabled = false;
        settings.AreBrowserAcceleratorKeysEnabled = false;
        Web.CoreWebView2.WebMessageReceived += Web_WebMessageReceived;
        // Pop-ups from the widget open in the default browser instead of a new WebView2 window.
        Web.CoreWebView2.NewWindowRequested += (_, e) => { e.Handled = true; Shared.OpenInBrowser(e.Uri); };
        // Set last, so a setup that throws part way is attempted again on the next Open.
        webReady = true;
    }

    private void Web_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        using var message = JsonDocument.Parse(e.WebMessageAsJson);
        var root = message.RootElement;
        switch (root.GetProperty("type").GetString())
        {
            case "ready":
                ready = true;
                duration = root.GetProperty("duration").GetInt32();
                break;
            case "failed":
                failed = true;
                break;
            case "state":
                // Widget state is ignored while a recording is open. It returns early because
                // OnState already refreshes the controls.
                if (own is null)
                    OnState(root.GetProperty("playing").GetBoolean(),
                        root.GetProperty("position").GetInt32(), root.GetProperty("duration").GetInt32());
                return;
            case "refused":
                Announcer.Say("Mixcloud wouldn't jump there, so it's playing from where it was.");
                break;
        }
        UpdateControls();
    }

    private void OnState(bool isPlaying, int at, int length)
    {
        var was = playing;
        playing = isPlaying;
        position = at;
        duration = length;
        // The first real playback of a show stops the live player.
        if (playing && !heardOnce) { heardOnce = true; Shared.Player.Stop(); }
        if (playing != was) Announcer.Say(playing ? "Playing " + open?.Replay.Title + "." : "Paused.");

        // Where the listener got to, so that a long show can be carried on later. The end of a show,
        // or the first few seconds, keeps nothing.
        if (heardOnce && open is not null)
        {
            // The first 30 seconds and the last 60 seconds save as 0, which removes the carry-on
            // offer.
            Store.Settings.ReplayPositions[open.Replay.Url] =
                position < ShortestKept || (duration > 0 && position >= duration - FinishedWithin) ? 0 : position;
            // Settings are written to disk only on reports that are not playing. While playing,
            // only the in-memory value changes.
            if (!playing) Store.Save();
        }
        UpdateControls();
    }

    private void UpdateControls()
    {
        PlayButton.IsEnabled = FromStartButton.IsEnabled = ready;
        BackButton.IsEnabled = ForwardButton.IsEnabled = ready && heardOnce;
        // Until the saved position is used or dropped, Play offers to carry on from it.
        PlayButton.Content = playing ? "Pause" : (resumeAt > 0 ? "Carry on from " + Site.Duration(resumeAt) : "Play");
        var spoken = failed
            ? (own is not null
                ? "The recording couldn't be played. Check your connection, or use Listen on Mixcloud's website."
                : "Mixcloud's player couldn't be loaded. Check your connection, or use Listen on Mixcloud's website.")
            : !ready ? "Loading the player…"
            : resumeAt > 0 ? "You left off at " + Site.Duration(resumeAt) + "."
            : playing ? $"Playing, {Site.Duration(position)} of {Site.Duration(duration)}."
            : position > 0 ? $"Paused at {Site.Duration(position)} of {Site.Duration(duration)}."
            : duration > 0 ? Site.Duration(duration) + " long." : "Ready to play.";
        // While playing, an existing Playing message is replaced directly, and only when its text
        // changes. Every other state goes through ReadOnlyText.Set together with the heading.
        if (playing && StateText.Text.StartsWith("Playing"))
        {
            if (StateText.Text != spoken) StateText.Text = spoken;
        }
        else
            ReadOnlyText.Set(StateText, PlayerHeading.Text, spoken);
    }

    /// <summary>
    /// Scripts sent before EnsureWeb has completed are dropped.
    /// </summary>
    private Task Run(string script) => webReady ? Web.CoreWebView2.ExecuteScriptAsync(script) : Task.CompletedTask;

    public void TogglePlay()
    {
        if (!ready) return;
        hasKeys = true;
        if (!playing) Shared.StartedAudio("replay");
        // The first Play with a saved position plays from there and clears it, so later presses
        // simply toggle.
        if (resumeAt > 0 && !playing)
        {
            var at = resumeAt;
            resumeAt = 0;
            PlayFrom(at);
        }
        else if (own is not null) own.TogglePlay();
        else Run("player.toggle()");
    }

    public void Pause()
    {
        if (own is not null) own.Pause();
        else Run("player.pause()");
    }

    private void PlayFrom(int seconds)
    {
        if (own is not null) own.PlayFrom(seconds);
        else Run($"player.playFrom({seconds})");
    }

    public void Skip(int seconds)
    {
        // Skipping waits until the show has actually played once.
        if (!heardOnce) return;
        if (own is not null) own.Skip(seconds);
        else Run($"player.skip({seconds})");
        Announcer.Say(seconds < 0 ? "Back 30 seconds." : "Forward 30 seconds.");
    }

    public void Close()
    {
        own?.Close();
        own = null;
    }

    private void Play_Click(object sender, RoutedEventArgs e) => TogglePlay();

    private void FromStart_Click(object sender, RoutedEventArgs e)
    {
        // Starting from the beginning discards the saved position.
        resumeAt = 0;
        hasKeys = true;
        Shared.StartedAudio("replay");
        PlayFrom(0);
        PlayButton.Focus();
    }

    private void Back_Click(object sender, RoutedEventArgs e) => Skip(-30);
    private void Forward_Click(object sender, RoutedEventArgs e) => Skip(30);

    private void Mixcloud_Click(object sender, RoutedEventArgs e)
    {
        if (open is null) return;
        // Playback is paused before the listener goes to the website.
        Pause();
        Shared.OpenInBrowser(open.Replay.Url);
    }

    private void Contact_Click(object sender, RoutedEventArgs e)
    {
        if (open is null) return;
        new MessageWindow(open.Presenter, ListenerMessage.ToPresenter(open.Presenter)) { Owner = Main }.ShowDialog();
    }

    /// <summary>Enter on a show opens it.</summary>
    private void ShowList_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || Keyboard.Modifiers != ModifierKeys.None) return;
        if (ShowList.SelectedItem is not Entry entry) return;
        e.Handled = true;
        // Open's task isn't awaited, so failures inside it are handled by Open itself.
        Open(entry);
    }

    private void ShowList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (ShowList.SelectedItem is Entry entry) Open(entry);
    }

    /// <summary>
    /// Called by a recording that fails and by WebView2 setup that fails. UpdateControls then picks
    /// the message to match the path in use.
    /// </summary>
    private void FailUnderAudio() { failed = true; UpdateControls(); }

    /// <summary>
    /// One list row: the presenter who can be contacted, the presenters' names for display, the
    /// replay, and the text that is read out.
    /// </summary>
    public sealed record Entry(Presenter Presenter, string Presenters, PresenterReplay Replay, string Spoken);
}
