using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;

namespace SytaNex.Desktop;

/// <summary>
/// Reminders of shows on the schedule: Windows notifications, scheduled with Windows 15 minutes
/// before the show starts, so that they come even when SytaNex is closed. The shows that have one
/// are remembered in Settings by their ids.
/// </summary>
public static class Reminders
{
    /// <summary>
    /// Keep this in step with the "Starts in 15 minutes" wording below.
    /// </summary>
    private static readonly TimeSpan Ahead = TimeSpan.FromMinutes(15);

    // The airings scheduled for each show: this week's and the next few, for while the app stays closed.
    private const int Weeks = 4;

    public static bool IsOn(ScheduledShow show) => Store.Settings.Reminders.Contains(show.Id);

    /// <summary>Turns the show's reminder on or off, and says whether it's now on.</summary>
    public static bool Toggle(ScheduledShow show, Schedule schedule)
    {
        var on = !IsOn(show);
        if (on) Store.Settings.Reminders.Add(show.Id);
        else Store.Settings.Reminders.Remove(show.Id);
        Store.Save();
        Sync(schedule);
        return on;
    }

    /// <summary>
    /// Replaces this app's scheduled notifications with those for the shows that have a reminder, at
    /// the times this schedule has them, so a show that moved is reminded at its new time.
    /// </summary>
    public static void Sync(Schedule schedule)
    {
        // Every notification this app has scheduled is removed, not only one show's, since all of
        // them are made here.
        var notifier = ToastNotificationManagerCompat.CreateToastNotifier();
        foreach (var scheduled in notifier.GetScheduledToastNotifications())
            notifier.RemoveFromSchedule(scheduled);

        var now = DateTimeOffset.Now;
        // A show with a reminder that isn't in this schedule gets no notification, though its id
        // is kept.
        foreach (var show in schedule.Shows.Where(IsOn))
        {
            var content = new ToastContentBuilder()
                .AddText(show.Title)
                .AddText(show.Presenter is { } p ? $"Starts in 15 minutes, with {p.Name}." : "Starts in 15 minutes.");
            for (var week = 0; week < Weeks; week++)
            {
                // The station's wall-clock time, the same across a clock change.
                var at = StationTime.WeeksLater(show.Next!.Start, week) - Ahead;
                // Times already past are left out. For a show at 10:00 with the time now 9:50,
                // reminders are set for next week and the two weeks after, not this week.
                if (at > now) notifier.AddToSchedule(new ScheduledToastNotification(content.GetXml(), at));
            }
        }
    }
}
