/*
 * Opens a window that shows one fixed help text describing each area, its keys, media keys,
 * updating and problem reports. The text box is focused once the window has loaded, so keyboard
 * and screen reader users land in it first.
 */
using System.Windows;

namespace SytaNex.Desktop;

public partial class HelpWindow : Window
{
    /// <summary>
    /// Nothing reads this text to bind keys, so when a shortcut changes elsewhere, its description
    /// here must be edited by hand. The raw string drops the indentation set by its closing quotes.
    /// </summary>
    private const string Text = """
        SytaNex for Windows

        The window has five areas, like the tabs in the phone app. Ctrl+1 to Ctrl+5 go to each from anywhere, or use the tabs at the top. F1 lists every key, and each item in the menu bar says its own key.

        SytaNex (Ctrl+1) says what's on SytaNex now, and has the player. Ctrl+P plays or pauses from anywhere. SytaNex keeps the last four hours, so you can pause and carry on later, go back and forward 30 seconds (Ctrl+B and Ctrl+F), go back to the start of the show (Ctrl+Shift+B), and return to live (Ctrl+L). F2 says what's playing at any time. Get in touch (Ctrl+G) sends the presenter on air a message, written or spoken.

        Schedule (Ctrl+2) shows a day at a time. Page Down and Page Up change day. Space on a show reminds you 15 minutes before it starts, with a Windows notification, even when SytaNex is closed.

        Listen Again (Ctrl+3) has the last of each show on Mixcloud. Enter opens one in the player, and it remembers where you left off. It plays through the sound card chosen in Settings, like the live stations.

        Tooting (Ctrl+4) is the conversation about SytaNex on Mastodon. Sign in, in the Tooting menu, to post, reply, boost and favourite. In the list, R replies, B boosts, F favourites and O opens the post; the Applications key gives a menu of the same. Ctrl+N writes a new post, and Ctrl+Enter sends it.

        Mushroom Escape (Ctrl+5) is our old-time radio station, with its own player and schedule. Ctrl+E plays it from anywhere and takes you there; Ctrl+M does the same for SytaNex.

        New shows and songs are read out by your screen reader as they come on. You can turn that off in Settings (Ctrl+Comma).

        The media keys on your keyboard or headset play and pause, and Next and Previous go forward and back 30 seconds, even when SytaNex isn't the window in front. Windows shows what's playing in its volume panel.

        SytaNex updates itself. When a new version is ready, it takes over the next time you close the app, or straight away with Restart to update in the Help menu.

        Something not right? Report a problem, in the Help menu, goes straight to the app's maker.
        """;

    public HelpWindow()
    {
        InitializeComponent();
        // The text is set from code, so the XAML needs only an empty box.
        HelpText.Text = Text;
        // Focus waits for Loaded, when the text box is part of the shown window and can take it.
        Loaded += (_, _) => HelpText.Focus();
    }

    /// <summary>
    /// Only the window closes, and nothing is saved or returned.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
