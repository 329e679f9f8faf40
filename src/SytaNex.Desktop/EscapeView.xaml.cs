/*
 * Shows what is on the Mushroom Escape station now, the player controls for it and a week of its
 * schedule as a day box and a show list. Each Update call refreshes the on-air text, then rebuilds
 * the days only when the schedule or the local date has changed, keeping the chosen day and show
 * where they still exist, and finally refreshes the player buttons. Choosing a day fills the show
 * list and picks the show on now, and choosing a show fills the details. The buttons and Page Up
 * and Page Down hand their work to the main window, the shared player or the day box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SytaNex.Desktop;

/// <summary>The old-time radio station, for a keyboard.</summary>
public partial class EscapeView : UserControl, IArea
{
    /// <summary>
    /// Together with shownDay, this records the schedule and date last turned into days, so Update
    /// skips the rebuild while neither has changed.
    /// </summary>
    EscapeSchedule shown;
    DateOnly shownDay;

    public EscapeView()
    {
        InitializeComponent();
    }

    MainWindow Main => (MainWindow)Window.GetWindow(this);
    Showing? Selected => ScheduleList.SelectedItem as Showing;

    public void FocusFirst() => OnAirText.Focus();

    public void Update()
    {
        var site = Shared.Site;
        if (site.Now?.Escape is { } escape)
        {
            // The station name stands in when no show title is known.
            var lines = new List<string> { escape.Show?.Title ?? "Mushroom Escape" };
            // The song is added only when it doesn't already contain the show title, ignoring
            // case: show "Dragnet" with song "dragnet part 2" gives a single line.
            if (escape.Song is { } song && (escape.Show is null || !song.Contains(
                escape.Show.Title, StringComparison.OrdinalIgnoreCase)))
                lines.Add("Playing: " + song);
            ReadOnlyText.Set(OnAirText, "On Mushroom Escape now", string.Join(Environment.NewLine, lines));
        }
        else
        {
            ReadOnlyText.Set(OnAirText, "On Mushroom Escape now", site.Problem ?? "Finding out what's on…");
        }
        // A missing station or app counts the same as false and hides the button.
        ContactButton.Visibility = site.Station?.App?.EscapeMessages == true ? Visibility.Visible : Visibility.Collapsed;

        // The date keeps it fresh past midnight.
        var today = DateOnly.FromDateTime(DateTime.Now);
        if (site.EscapeSchedule is { } programme && (programme != shown || today != shownDay))
        {
            shown = programme;
            shownDay = today;
            var now = DateTimeOffset.Now;
            var days = ScheduleDays.ForWeek(programme, now, TimeZoneInfo.Local)
                .Select(day =>
                {
                    var items = day.Items.ToList();
                    return new Day(day.Date, ScheduleDays.DayHeading(day.Date, today), items.Select((s, i) =>
                        new Showing(s.Show, s.Start, s.Start <= now && (i + 1 >= items.Count || now < items[i + 1].Start)))
                        .ToList());
                }).ToList();
            // The day and show are read before ItemsSource is replaced, because replacing it drops
            // the selection.
            var keepDate = (DayBox.SelectedItem as Day)?.Date;
            var keepAt = Selected?.Start;
            DayBox.ItemsSource = days;
            // When the kept day is gone or nothing was chosen, FindIndex gives -1 and Math.Max
            // picks the first day. Changing the selection runs DayBox_SelectionChanged, which
            // fills ScheduleList.
            DayBox.SelectedIndex = Math.Max(0, days.FindIndex(d => d.Date == keepDate));
            // The show that was chosen before is found again by its start time and, when it still
            // exists, replaces the on-now pick.
            if (keepAt is { } at && ScheduleList.Items.Cast<Showing>().ToList().FindIndex(s => s.Start == at) is >= 0 and var by)
                ScheduleList.SelectedIndex = by;
        }
        UpdatePlayer();
    }

    public void UpdatePlayer()
    {
        var player = Shared.Player;
        // This stays true while the station is paused, so the labels still refer to Mushroom
        // Escape.
        bool playing = player.Station == Stations.Escape;
        PlayButton.Content = playing && player.IsPlaying ? "Pause Mushroom Escape" : "Play Mushroom Escape";
        // A paused stream is only rewindable when it is behind live.
        bool rewindable = playing && player.Rewindable && (player.IsPlaying || player.Behind > 0);
        BackButton.IsEnabled = ForwardButton.IsEnabled = StartButton.IsEnabled = rewindable;
        LiveButton.IsEnabled = playing && player.IsBehind;
        StartButton.Content = "Start of " + (playing ? (Shared.Site.EscapeTitleAt(player.Hearing)?.Title ?? "this programme") : "this programme");
        // Main would fail when the view is in no MainWindow, so this uses a type test and leaves
        // the label as it is.
        if (Window.GetWindow(this) is MainWindow main)
            SleepButton.Content = main.SleepText;
        BehindText.Text = playing && player.IsBehind ? "You're listening " + Site.Duration(player.Behind) + " behind live." : "";
    }

    private void DayBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ScheduleList.ItemsSource = (DayBox.SelectedItem as Day)?.Showings;
        if (ScheduleList.ItemsSource is IReadOnlyList<Showing> day && day.Count > 0)
            ScheduleList.SelectedIndex = Math.Max(0, day.ToList().FindIndex(s => s.OnNow));
        ShowDetails();
    }

    private void ScheduleList_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowDetails();

    private void ShowDetails()
    {
        var show = Selected?.Show;
        ReadOnlyText.Set(DetailsText, "About this show",
            show is { Description.Length: > 0 } ? Mastodon.PlainText(show.Description) : show is null ? "" : "No description for this show.");
        PageButton.Visibility = show?.Page is null ? Visibility.Collapsed : Visibility.Visible;
        PageButton.Content = show?.Title + "'s web page";
    }

    private void ScheduleList_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Any modifier lets the key pass, so window shortcuts such as Ctrl+2 still work from the
        // list.
        if (Keyboard.Modifiers != ModifierKeys.None) { return; }
        switch (e.Key)
        {
            // Without a page, Enter is left unhandled for the list's own use.
            case Key.Enter: if (Selected?.Show.Page is { } page) Shared.OpenInBrowser(page); else return; break;
            case Key.PageDown: ChangeDay(1); break;
            case Key.PageUp: ChangeDay(-1); break;
            default: return;
        }
        e.Handled = true; // Page Up and Page Down in a list box select the edge item, not the next day.
    }

    /// <summary>Moves by a day, for Page Up and Page Down.</summary>
    private void ChangeDay(int by)
    {
        int day = DayBox.SelectedIndex + by;
        // Stepping past either end speaks where the user is instead of wrapping around.
        if (day < 0 || day >= DayBox.Items.Count)
        {
            Announcer.Say(by > 0 ? "That's the last day of the week ahead." : "That's today.");
            return;
        }
        DayBox.SelectedIndex = day;
        Announcer.Say(((Day)DayBox.SelectedItem).Heading);
        ScheduleList.UpdateLayout(); // so the new day's first show is there to give the focus to
        (ScheduleList.ItemContainerGenerator.ContainerFromIndex(Math.Max(0, ScheduleList.SelectedIndex)) as ListBoxItem)?.Focus();
    }

    private void Play_Click(object sender, RoutedEventArgs e)
        => ((Shared.Player.Station == Stations.Escape && (Shared.Player.IsPlaying || Shared.Player.Behind > 0)) ? Main.PlayPause : (Action)(() => Shared.Play(Stations.Escape)))();

    private void Back_Click(object sender, RoutedEventArgs e) => Main.Skip(-30);
    private void Forward_Click(object sender, RoutedEventArgs e) => Main.Skip(30);
    private void Live_Click(object sender, RoutedEventArgs e) => Main.PlayLive();
    private void Start_Click(object sender, RoutedEventArgs e) => Main.StartOfShow();
    private void Sleep_Click(object sender, RoutedEventArgs e) => Main.ShowSleep();
    /// <summary>
    /// ShowDialog blocks until the message window closes, and Owner keeps that window above the
    /// main one.
    /// </summary>
    private void Contact_Click(object sender, RoutedEventArgs e) => new MessageWindow(null, ListenerMessage.ToEscape) { Owner = Main }.ShowDialog();

    private void Page_Click(object sender, RoutedEventArgs e)
    {
        if (Selected?.Show.Page is { } page) Shared.OpenInBrowser(page);
    }

    /// <summary>A day of the schedule.</summary>
    public sealed record Day(DateOnly Date, string Heading, IReadOnlyList<Showing> Showings)
    {
        /// <summary>
        /// The day box shows and speaks each day by its heading.
        /// </summary>
        public override string ToString() => Heading;
    }

    /// <summary>A show in the schedule: still on now, or when it starts.</summary>
    public sealed record Showing(EscapeShow Show, DateTimeOffset Start, bool OnNow)
    {
        public string Title => Show.Title;
        /// <summary>
        /// This gives, for example, "On now, 21:30, Dragnet", with the start time in the local zone
        /// and the culture's short time pattern.
        /// </summary>
        public string Spoken => (OnNow ? "On now, " : "") + Start.ToLocalTime().ToString("t") + ", " + Show.Title;
    }
}
