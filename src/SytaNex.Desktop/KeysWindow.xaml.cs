/*
 * Shows the keyboard shortcuts in titled sections, from a static table bound to the Sections items
 * control. Once the window has loaded, it selects and focuses the first entry of the first
 * section's list, so keyboard and screen reader users start inside a list. A mouse wheel turned
 * over a list scrolls the nearest enclosing ScrollViewer instead, so the whole page moves rather
 * than only the inner list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SytaNex.Desktop;

public partial class KeysWindow : Window
{
	public
	sealed
	record
	KeyHelp
	(
		string Key,
		string Does
	)
	{
		/// <summary>
		/// Joins the key and its action into one string for an entry, such as "F5: Refresh".
		/// </summary>
		public string Spoken => $"{Key}: {Does}";
	}

	public
	sealed
	record
	Section
	(
		string Title,
		IReadOnlyList<KeyHelp> Keys
	);

	/// <summary>
	/// The order of sections and of entries in this table is the order in which they are shown.
	/// </summary>
	public static readonly Section[] All =
	[
		new
		(
			"Anywhere",
			[
				new("Ctrl+1", "Go to SytaNex"),
				new("Ctrl+2", "Go to the Schedule"),
				new("Ctrl+3", "Go to Listen Again"),
				new("Ctrl+4", "Go to Tooting"),
				new("Ctrl+5", "Go to Mushroom Escape"),
				new("Ctrl+P", "Play or pause. While a Listen Again show is the last thing you played, it plays or pauses that"),
				new("Ctrl+M", "Play SytaNex, and go to its tab"),
				new("Ctrl+E", "Play Mushroom Escape, and go to its tab"),
				new("Ctrl+B", "Back 30 seconds"),
				new("Ctrl+F", "Forward 30 seconds"),
				new("Ctrl+L", "Play live"),
				new("Ctrl+Shift+B", "Go back to the start of the show, or on Escape the programme, you're hearing"),
				new("Ctrl+Up Arrow", "Volume up"),
				new("Ctrl+Down Arrow", "Volume down"),
				new("F2", "Say what's playing, and how long the show has left"),
				new("Ctrl+T", "Sleep timer"),
				new("Ctrl+G", "Get in touch with the presenter on air"),
				new("Ctrl+N", "Write a new post on Mastodon"),
				new("F5", "Refresh"),
				new("F6", "Move between the tabs and the area you're in"),
				new("Ctrl+Comma", "Settings"),
				new("F1", "These keys"),
				new("Alt", "The menu bar. Each menu item says its own key"),
				new("Play/Pause key", "On the keyboard or headset, plays or pauses even when SytaNex isn't the window in front"),
				new("Next and Previous keys", "Forward and back 30 seconds")
			]
		),
		new
		(
			"In the Schedule's list of shows",
			[
				new("Space", "Remind me 15 minutes before the show, or stop reminding me. Reminders come as Windows notifications, even when SytaNex is closed"),
				new("Page Down", "Next day"),
				new("Page Up", "Previous day"),
				new("Enter", "Listen again to the last one, if it's on Mixcloud"),
				new("A letter", "Go to the next show whose title starts with it")
			]
		),
		new
		(
			"In Listen Again",
			[
				new("Enter", "Open the show in the player"),
				new("A letter", "Go to the next entry starting with it: a presenter, or a day, as sorted"),
				new("Ctrl+P", "Play or pause the show"),
				new("Ctrl+B and Ctrl+F", "Back and forward 30 seconds")
			]
		),
		new
		(
			"In Tooting's list of posts",
			[
				new("R", "Reply"),
				new("B", "Boost, or unboost if you already have"),
				new("F", "Favourite, or unfavourite if you already have"),
				new("O", "Open the post in your browser"),
				new("C", "Copy the post's text"),
				new("Applications key or Shift+F10", "A menu of all of these, and reporting a post to the moderators")
			]
		),
		new
		(
			"In Tooting's Write box",
			[
				new("Ctrl+Enter", "Post, or send the reply. #SytaNex is added if it isn't there"),
				new("Enter", "Start a new line"),
				new("Escape", "Stop replying")
			]
		),
		new
		(
			"In the Escape schedule's list of showings",
			[
				new("Enter", "Open the show's web page, if it has one"),
				new("Page Down", "Next day"),
				new("Page Up", "Previous day"),
				new("A letter", "Go to the next showing whose title starts with it")
			]
		)
	];

	public KeysWindow()
	{
		InitializeComponent();
		Sections.ItemsSource = All;
		// The item containers don't exist until layout has run, so focusing has to wait for
		// Loaded.
		Loaded += OnLoaded;
	}

	void
	List_PreviewMouseWheel
	(
		object sender,
		MouseWheelEventArgs e
	)
	{
		// Marking the event handled stops the list from scrolling itself. If no ScrollViewer is
		// found above it, the wheel does nothing at all.
		e.Handled = true;
		for (var parent = VisualTreeHelper.GetParent((DependencyObject)sender); parent != null; parent = VisualTreeHelper.GetParent(parent))
		{
			if (parent is ScrollViewer viewer)
			{
				// A standard wheel notch has a Delta of 120, which moves the page 40 units. A
				// positive Delta, turning the wheel away from you, lowers the offset and scrolls
				// up.
				viewer.ScrollToVerticalOffset(viewer.VerticalOffset - e.Delta / 3d);
				return;
			}
		}
	}

	void
	Close_Click
	(
		object sender,
		RoutedEventArgs e
	)
	=> Close();

	void
	OnLoaded
	(
		object sender,
		RoutedEventArgs e
	)
	{
		// Forces the section containers to be generated now, so ContainerFromIndex returns a
		// container rather than null.
		Sections.UpdateLayout();
		var section = Sections.ItemContainerGenerator.ContainerFromIndex(0) as ContentPresenter;
		if (section != null)
		{
			var list = FindChild<ListBox>(section);
			if (list != null)
			{
				// Selecting alone doesn't move keyboard focus, so a second layout pass creates the
				// first ListBoxItem before it is given focus.
				list.SelectedIndex = 0;
				list.UpdateLayout();
				(list.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem)?.Focus();
			}
		}
	}

	static
	T?
	FindChild<T>
	(
		DependencyObject parent
	)
	where T : DependencyObject
	{
		// Searches depth-first and tests each child before its descendants, so it returns the
		// first match in that order, or null when the subtree has none.
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
		{
			var child = VisualTreeHelper.GetChild(parent, i);
			if (child is T found)
			{
				return found;
			}
			var deeper = FindChild<T>(child);
			if (deeper != null)
			{
				return deeper;
			}
		}
		return null;
	}
}
