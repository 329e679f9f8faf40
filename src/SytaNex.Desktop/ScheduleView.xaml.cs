using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SytaNex.Desktop;

/// <summary>
/// The Schedule menu item's full page, built on demand from the schedule the site serves.
/// Everything works on your own clock, with your reminder setting shown beside its show.
/// </summary>
public partial class ScheduleView : UserControl, IArea
{
    // What's filled in so far; this only rebuilds when a new schedule arrives.
    private Schedule? shown;
    private bool syncedReminders;

    public ScheduleView()
    {
        InitializeComponent();
    }

    private MainWindow Main => (MainWindow)Window.GetWindow(this)!;
    private ScheduledShow? Selected => (ShowList.SelectedItem as Entry)?.Show;

    /// <summary>One show, as the list shows it.</summary>
    public sealed class Entry(ScheduledShow show, bool onNow)
    {
        public ScheduledShow Show { get; } = show;
        /// <summary>
        /// Worked out when the list is built, so it only changes when a new schedule arrives and
        /// the list is rebuilt.
        /// </summary>
        public bool OnNow { get; } = onNow;

        public string Title => Show.Title;

        // Said as the list is read: whether it's on now, its times on your clock, its title,
        // presenter and kind, with the reminder state at the end if one is set.
        public string Spoken
        {
            get
            {
                var start = Show.Next.Start.ToLocalTime();
                var end = Show.Next.End.ToLocalTime();
                var presenter = Show.Presenter is { } p
                    ? " with " + p.Name + (Show.GuestHost ? " (guest host)" : "")
                    : "";
                return $"{(OnNow ? "On now, " : "")}{start:t} to {end:t}, {Show.Title}{presenter}, {Site.KindText(Show.Kind)}"
                    + (Reminders.IsOn(Show) ? ", reminder on" : "");
            }
        }
    }

    /// <summary>One day with its shows, for the day dropdown.</summary>
    public sealed record Day(DateOnly Date, string Heading, IReadOnlyList<Entry> Shows)
    {
        public override string ToString() => Heading;
    }

    /// <summary>
    /// Puts the cursor where the listener left it: on the show list (or, failing that,
    /// the day dropdown when there are no shows that day).
    /// </summary>
    public void FocusFirst()
    {
        if (ShowList.Items.Count == 0)
        {
            DayBox.Focus();
            return;
        }
        // UpdateLayout makes the list create the selected row, so ContainerFromIndex isn't null
        // for a row that hasn't been drawn yet.
        if (ShowList.SelectedIndex < 0) ShowList.SelectedIndex = 0;
        ShowList.UpdateLayout();
        (ShowList.ItemContainerGenerator.ContainerFromIndex(ShowList.SelectedIndex) as ListBoxItem)?.Focus();
    }

    /// <summary>
    /// Called when the Schedule menu is opened: build the week of days, everything using
    /// your own clock.
    /// </summary>
    public void Update()
    {
        var schedule = Shared.Site.Schedule;
        // Returning early for the schedule already shown keeps the listener's day and show
        // selection as they were.
        if (schedule is null || schedule == shown) return;
        shown = schedule;

        // Reminders are synced only against the first schedule this page shows.
        if (!syncedReminders)
        {
            syncedReminders = true;
            Reminders.Sync(schedule);
        }

        // Taken once, so every entry is judged against the same moment. The start counts and the
        // end doesn't: a show ending at 10:00 isn't on now at 10:00.
        var today = DateOnly.FromDateTime(DateTime.Now);
        var now = DateTimeOffset.Now;
        var days = ScheduleDays.ForWeek(schedule, TimeZoneInfo.Local).Select(d => new Day(d.Date,
            ScheduleDays.DayHeading(d.Date, today),
            d.Items.Select(s => new Entry(s, s.Next.Start <= now && now < s.Next.End)).ToList())).ToList();

        // Read before ItemsSource is replaced, because replacing it clears the selection.
        var keepDate = (DayBox.SelectedItem as Day)?.Date;
        var keepId = Selected?.Id;
        DayBox.ItemsSource = days;
        // FindIndex gives -1 when nothing was picked or that day is gone, so this falls back to
        // the first day. Selecting the day refills the show list through DayBox_SelectionChanged,
        // so the search below looks at the new day's entries.
        DayBox.SelectedIndex = Math.Max(0, days.FindIndex(d => d.Date == keepDate));
        if (keepId is { } id)
        {
            var index = ShowList.Items.Cast<Entry>().ToList().FindIndex(e => e.Show.Id == id);
            // If the show isn't on that day any more, the first show stays selected.
            if (index >= 0) ShowList.SelectedIndex = index;
        }
    }

    private void DayBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ShowList.ItemsSource = (DayBox.SelectedItem as Day)?.Shows;
        // Each new day starts on its first show.
        if (ShowList.Items.Count > 0) ShowList.SelectedIndex = 0;
        ShowDetails();
    }

    private void ShowList_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowDetails();

    private void ShowDetails()
    {
        var show = Selected;
        ReadOnlyText.Set(DetailsText, "About this show",
            show is null ? "" : (show.Details is { Length: > 0 } details ? Mastodon.PlainText(details) : "No details for this show."));
        RemindButton.IsEnabled = show is not null;
        RemindButton.Content = show is not null && Reminders.IsOn(show) ? "Stop reminding me" : "Remind me";
        ReplayButton.Visibility = show?.Replay is null ? Visibility.Collapsed : Visibility.Visible;
        ReplayButton.Content = show is null ? "Listen again" : "Listen again to the last " + show.Title;
        var presenter = show?.Presenter;
        ContactButton.Visibility = presenter?.CanMessage == true ? Visibility.Visible : Visibility.Collapsed;
        ContactButton.Content = "Get in touch with " + presenter?.Name;
        PageButton.Visibility = presenter?.Page is null ? Visibility.Collapsed : Visibility.Visible;
        PageButton.Content = presenter?.Name + "'s web page";
    }

    private void ShowList_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only bare keys are taken here. With a modifier held, the key goes to the list as usual.
        if (Keyboard.Modifiers != ModifierKeys.None) return;
        switch (e.Key)
        {
            case Key.Space: ToggleReminder(); break;
            case Key.PageDown: ChangeDay(+1); break;
            case Key.PageUp: ChangeDay(-1); break;
            // Without a replay, Enter isn't marked handled and does its usual job.
            case Key.Enter when Selected?.Replay is not null: ListenAgain(); break;
            default: return;
        }
        e.Handled = true;
    }

    private void ChangeDay(int by)
    {
        var index = DayBox.SelectedIndex + by;
        // Moving before the first day or past the last leaves the selection where it is and just
        // says so.
        if (index < 0 || index >= DayBox.Items.Count)
        {
            Announcer.Say(by > 0 ? "That's the last day of the week ahead." : "That's today.");
            return;
        }
        DayBox.SelectedIndex = index;
        Announcer.Say(((Day)DayBox.SelectedItem).Heading);
        FocusFirst();
    }

    private void ToggleReminder()
    {
        var show = Selected;
        // Toggle needs the whole schedule as well as the show, so there's nothing to do before one
        // is shown.
        if (show is null || shown is null) return;
        Announcer.Say(Reminders.Toggle(show, shown)
            ? $"You'll be reminded 15 minutes before {show.Title}."
            : $"Reminder for {show.Title} off.");
        // Keep the list where it is and tell the row its state has changed.
        var index = ShowList.SelectedIndex;
        ShowList.Items.Refresh();
        ShowList.SelectedIndex = index;
        // Refresh rebuilds the rows, so focus goes back onto the selected one.
        FocusFirst();
        ShowDetails();
    }

    /// <summary>Opens the finished episode on the Listen Again menu, where it can be played.</summary>
    private void ListenAgain()
    {
        if (Selected is { } show) Main.Replays.OpenShow(show);
    }

    private void Remind_Click(object sender, RoutedEventArgs e) => ToggleReminder();
    private void Replay_Click(object sender, RoutedEventArgs e) => ListenAgain();

    private void Contact_Click(object sender, RoutedEventArgs e)
    {
        if (Selected?.Presenter is { } presenter)
            new MessageWindow(presenter, ListenerMessage.ToPresenter(presenter)) { Owner = Main }.ShowDialog();
    }

    private void Page_Click(object sender, RoutedEventArgs e)
    {
        if (Selected?.Presenter?.Page is { } page) Shared.OpenInBrowser(page);
    }
}
