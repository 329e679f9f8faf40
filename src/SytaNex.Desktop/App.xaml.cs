using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Velopack;

namespace SytaNex.Desktop;

public partial class App : Application
{
    // Windows convention: a roaming app data folder under the user.
    public static readonly string CrashLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "SytaNex", "Windows", "problems.log");

    public App()
    {
        // Velopack hook; must be first, and does nothing outside an installed package.
        VelopackApp.Build().Run();
        DispatcherUnhandledException += OnUnhandled;
        // Marking it observed keeps it to a log entry.
        TaskScheduler.UnobservedTaskException += (_, e) => { Log(e.Exception); e.SetObserved(); };
        // This can only log; the process still ends afterwards.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => { if (e.ExceptionObject is Exception x) Log(x); };
        // Paging, Home/End and arrow keys in an empty list have nowhere to go; swallow them so focus doesn't jump elsewhere.
        EventManager.RegisterClassHandler(typeof(ListBox), UIElement.PreviewKeyDownEvent, new KeyEventHandler(EmptyListKeys));
    }

    static void EmptyListKeys(object sender, KeyEventArgs e)
    {
        // Key.PageUp through Key.Down is one unbroken run of values that covers the paging,
        // Home/End and arrow keys.
        if (sender is ListBox { Items.Count: 0 } && e.Key is >= Key.PageUp and <= Key.Down)
            e.Handled = true;
    }

    void OnUnhandled(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Log(e.Exception);
        e.Handled = true;                // keep the app alive instead of dying on a stray error
        Announcer.Say("Something went wrong in SytaNex. It's been noted; if it keeps happening, use Report a problem in the Help menu.");
    }

    public static void Log(Exception e)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CrashLog)!);
            // Keep only the tail so repeat errors can't grow it without limit.
            var existing = File.Exists(CrashLog) ? File.ReadAllText(CrashLog) : "";
            // Trimming to 40,000 once past 50,000 leaves slack, so the file isn't cut on every
            // entry; the cut may start mid-entry.
            if (existing.Length > 50_000) existing = existing[^40_000..];
            // Record which build failed, so a report says where to look.
            File.WriteAllText(CrashLog, existing + $"{DateTimeOffset.Now:u} version {Updates.Running}\n{e}\n\n");
        }
        catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    /// <summary>The most recent entry, for Help ▸ Report a problem to attach.</summary>
    public static string? LatestProblem()
    {
        try
        {
            if (!File.Exists(CrashLog)) return null;
            // TrimEnd drops the trailing blank line, so the last blank-line separator is the one
            // before the final entry.
            var all = File.ReadAllText(CrashLog).TrimEnd();
            var i = all.LastIndexOf("\n\n", StringComparison.Ordinal);
            var last = i >= 0 ? all[(i + 2)..] : all;
            // Keep the start, which holds the timestamp and version line.
            return last.Length > 4_000 ? last[..4_000] : last;
        }
        catch (IOException) { return null; }
    }
}
