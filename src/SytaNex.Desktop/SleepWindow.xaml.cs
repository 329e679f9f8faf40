using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SytaNex.Desktop;

/// <summary>Sets, leaves, or cancels the sleep timer.</summary>
public partial class SleepWindow : Window
{
    /// <summary>The options: -1 means the end of the current show, 0 turns the timer off, and the rest are minutes.</summary>
    static readonly (string, int)[] Options =
    [
        ("In 15 minutes", 15),
        ("In 30 minutes", 30),
        ("In 45 minutes", 45),
        ("In 1 hour", 60),
        ("In 90 minutes", 90),
        ("In 2 hours", 120),
        ("At the end of this show", -1),
        ("Turn the sleep timer off", 0),
    ];

    /// <summary>What was chosen: -1 for the end of the current show, 0 to turn the timer off, or the minutes from now.</summary>
    public int Minutes { get; private set; }

    public SleepWindow(DateTimeOffset? on)
    {
        InitializeComponent();
        NowText.Text = on is { } at
            ? $"The sleep timer is on: playback stops at {at.ToLocalTime():t}."
            : "The sleep timer is off.";
        foreach (var (text, _) in Options)
            Choices.Items.Add(new ListBoxItem { Content = text });
        // With the timer off, "In 30 minutes" starts selected; with it on, "Turn the sleep timer
        // off" does.
        Choices.SelectedIndex = on is null ? 1 : Options.Length - 1;
        // The item container exists only once the window has loaded, so keyboard focus is moved to
        // the selected item then.
        Loaded += (_, _) => (Choices.ItemContainerGenerator.ContainerFromIndex(Choices.SelectedIndex) as ListBoxItem)?.Focus();
    }

    void Ok_Click(object sender, RoutedEventArgs e)
    {
        // With nothing selected, SelectedIndex is -1, and this falls back to the first option (15
        // minutes).
        Minutes = Options[Math.Max(0, Choices.SelectedIndex)].Item2;
        DialogResult = true;
    }

    void Choices_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) => Ok_Click(sender, e);
}
