using System.Windows;
using System.Windows.Controls;

namespace SytaNex.Desktop;

/// <summary>
/// Asks who's listening (for the "requested by" line on Request a song) and which sound
/// device the stream should come out of.
/// </summary>
public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();

        var settings = Store.Settings;
        NameBox.Text = settings.Name;
        EmailBox.Text = settings.Email;
        AnnounceBox.IsChecked = settings.AnnounceSongs;
        StationPostsBox.IsChecked = settings.StationPosts;
        MastodonText.Text = settings.SignIn?.SignedIn == true
            ? "Signed in as " + settings.SignIn.Handle + ". To sign out, use Sign out in the Tooting menu."
            : "Not signed in. To post, reply, boost and favourite, use Sign in in the Tooting menu.";

        Loaded += async (_, _) =>
        {
            NameBox.Focus();
            // The device lists arrive after the window opens. If OK is pressed before they do,
            // nothing is selected and the saved devices stay as they were.
            Fill(PlayBox, await SoundDevices.OutputsAsync(), settings.PlayDevice);
            Fill(RecordBox, await SoundDevices.MicrophonesAsync(), settings.RecordDevice);
        };
    }

    private static void Fill(ComboBox box, IReadOnlyList<SoundDevice> devices, string? chosen)
    {
        var list = devices.ToList();
        // A device chosen earlier that isn't plugged in any more is still named, rather than
        // silently turning into the default device every time settings are saved.
        if (chosen is not null && list.All(d => d.Id != chosen))
            list.Add(new SoundDevice(chosen, "The device chosen before (not connected now)"));
        box.ItemsSource = list;
        // With no earlier choice, FindIndex gives -1 and the first device is selected.
        box.SelectedIndex = Math.Max(0, list.FindIndex(d => d.Id == chosen));
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        var settings = Store.Settings;
        // A newly chosen playing device takes over the stream straight away.
        if (PlayBox.SelectedItem is SoundDevice play && play.Id != settings.PlayDevice)
        {
            settings.PlayDevice = play.Id;
            // Not awaited, so the dialog closes without waiting for the switch.
            _ = Shared.Player.UseDeviceAsync();
        }
        if (RecordBox.SelectedItem is SoundDevice record) settings.RecordDevice = record.Id;
        settings.Name = NameBox.Text.Trim();
        settings.Email = EmailBox.Text.Trim();
        settings.AnnounceSongs = AnnounceBox.IsChecked == true;
        settings.StationPosts = StationPostsBox.IsChecked == true;
        // Saved once, after every field is set.
        Store.Save();
        DialogResult = true;
    }
}
