using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Input;

namespace SytaNex.Desktop;

/// <summary>
/// Speaks a short screen-reader announcement (a live-region notification) for events that don't move focus or change a media bar.
/// Only the most recent message is kept, so a newer message replaces the previous one rather than queueing up
/// behind it. Safe to call from any thread; a no-op when there's nothing to talk to.
/// </summary>
public static class Announcer
{
    public static void Say(string message)
    {
        if (string.IsNullOrWhiteSpace(message) || Application.Current == null) return;
        // Focus and automation peers belong to the UI thread, so the work is queued there and the
        // caller doesn't wait.
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            // The focused control is the usual channel; with nothing focused, announce through the window.
            var host = Keyboard.FocusedElement as UIElement ?? Application.Current.MainWindow;
            if (host == null) return;
            // A notification needs a peer, so create one if the element has none yet.
            var peer = UIElementAutomationPeer.FromElement(host) ?? UIElementAutomationPeer.CreatePeerForElement(host);
            peer?.RaiseNotificationEvent(AutomationNotificationKind.ActionCompleted, AutomationNotificationProcessing.ImportantMostRecent, message, "SytaNex");
        }));
    }
}
