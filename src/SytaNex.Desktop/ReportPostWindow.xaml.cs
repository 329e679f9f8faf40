using System.Windows;
using System.Windows.Controls;

namespace SytaNex.Desktop;

/// <summary>
/// Asks for an optional comment before a post is reported to its server's moderators,
/// saying plainly who will read it.
/// </summary>
public partial class ReportPostWindow : Window
{
    /// <summary>
    /// Trimmed, so a comment of only spaces comes back empty.
    /// </summary>
    public string Comment => CommentBox.Text.Trim();

    public ReportPostWindow(string name)
    {
        InitializeComponent();
        AboutText.Text =
            $"This sends {name}'s post to your Mastodon server's moderators, who pass it on to {name}'s server. {name} isn't told who reported it.";
        // Focus waits for Loaded, because the box can't take keyboard focus until the window is
        // shown.
        Loaded += (_, _) => CommentBox.Focus();
    }

    private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
