using System.Windows;
using System.Windows.Controls;

namespace SytaNex.Desktop;

/// <summary>
/// Asks which Mastodon server an account is on. Nearly everyone is on mastodon.social,
/// so the box starts with that in it, ready to just press Enter.
/// </summary>
public partial class SignInWindow : Window
{
    /// <summary>
    /// Trimmed, so spaces around a pasted name don't stop it being recognised.
    /// </summary>
    public string Server => ServerBox.Text.Trim();

    public SignInWindow()
    {
        InitializeComponent();
        Loaded += (_, _) => ServerBox.Focus();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // The window stays open until the text is accepted as a server name.
        if (Mastodon.ServerAddress(Server) is null)
        {
            MessageBox.Show(this, "That isn't a server name. Type something like caneandable.social.",
                "Sign in to Mastodon");
            ServerBox.Focus();
            return;
        }
        DialogResult = true;
    }
}
