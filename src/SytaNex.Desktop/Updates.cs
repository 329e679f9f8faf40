using Velopack;

namespace SytaNex.Desktop;

/// Updates for this app through Velopack: looking for a newer release, downloading it, and putting it in
/// place when the app closes.
public static class Updates
{
    /// Where an installed copy of this app looks for updates.
    public const string Feed = "https://sytanex.com/windows/";

    private static UpdateManager? manager;

    /// The downloaded release waiting to be installed, or unset if nothing has been found.
    private static VelopackAsset? ready;

    private static bool checking;

    /// The release waiting to be installed, as its version, for anything that reports it to someone.
    public static string? Ready => ready?.Version.ToString();

    /// The version this copy is, for the same.
    public static string Running =>
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "unknown";

    /// Look for a newer release, and download it if there is one.
    ///
    /// The release's version when one was downloaded, and null when there is none, when one is already
    /// waiting, or when the check failed.
    public static async Task<string?> CheckAsync()
    {
        // A call made while another is still awaiting returns null rather than starting a second
        // download.
        if (ready is not null || checking)
            return null;

        checking = true;

        try
        {
            manager ??= new UpdateManager(Feed);

            // A copy not installed through Velopack stops here without asking the feed.
            if (!manager.IsInstalled || await manager.CheckForUpdatesAsync() is not { } update)
                return null;

            await manager.DownloadUpdatesAsync(update);
            // Set only after the download finishes, so ApplyOnExit never sees a release that is
            // still partly downloaded.
            ready = update.TargetFullRelease;

            return Ready;
        }
        catch (Exception)
        {
            // No connection, no write permission where the update would be staged: nothing changes, and the
            // check goes again next time there is reason to look.
            return null;
        }
        finally
        {
            // Cleared on every path, including the early return and a failure, so a later check is
            // never blocked.
            checking = false;
        }
    }

    /// Put a downloaded update in place silently when this app closes, re-running it if `restart`. Does
    /// nothing if there is nothing downloaded.
    public static void ApplyOnExit(bool restart)
    {
        // A null manager means no check has ever run.
        if (manager is null || ready is null)
            return;

        try
        {
            manager.WaitExitThenApplyUpdates(ready, true, restart);
        }
        catch (Exception)
        {
            // Leaving after all; whatever was downloaded is still there for the next check.
        }
    }
}
