/*
 * Shows a list of hashtag posts fetched from Mastodon and lets a signed-in listener post, reply,
 * boost, favourite, report, open and copy them. The list is refreshed on demand and by a
 * one-minute timer. The loading and signingIn flags keep a refresh or a sign-in from starting
 * while another is running. Boosting, favouriting and reporting all go through ActOnSelected. It
 * first makes sure someone is signed in, then uses Find to turn the post's Url into the same post
 * on the account's own server. Find caches each post it resolves by that Url, and the cache is
 * emptied whenever a new sign-in succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SytaNex.Desktop;

/// SytaNex's Mastodon view: what the station has been posting about,
/// and anyone signed in can post, reply, boost and favourite too.
public partial class TootingView : UserControl, IArea
{
    /// <summary>
    /// The timer runs for as long as this control exists, but a tick does nothing while the page is
    /// hidden.
    /// </summary>
    public TootingView()
    {
        InitializeComponent();

        // Re-read Mastodon while this page can be seen: a listener who stayed on it has not pressed refresh.
        timer.Tick += async (_, _) => { if (IsVisible) await RefreshAsync(); };
        timer.Start();
    }

    /// <summary>
    /// A DispatcherTimer ticks on the UI thread, so RefreshAsync can change controls directly.
    /// </summary>
    private readonly DispatcherTimer timer = new() { Interval = TimeSpan.FromMinutes(1) };

    /// A post already resolved to an account on this Mastodon server, so boosting one again needs no lookup.
    private readonly Dictionary<string, MastodonStatus> statuses = [];

    /// <summary>
    /// Set by ReplyToSelected. It is cleared by StartPost, by Escape and by a successful post.
    /// PostAsync uses its Url to find the id to reply to.
    /// </summary>
    private MastodonPost? replyingTo;

    /// <summary>
    /// A second refresh asked for by the timer, F5 or a finished post returns at once instead of
    /// waiting.
    /// </summary>
    private bool loading;
    private bool signingIn;

    private Entry? Selected => PostList.SelectedItem as Entry;

    /// <summary>
    /// A stored sign-in counts only when SignedIn is true; anything else gives null and is treated
    /// as not signed in.
    /// </summary>
    private static MastodonSignIn? SignIn => Store.Settings.SignIn is { SignedIn: true } account ? account : null;

    public void FocusFirst()
    {
        if (PostList.Items.Count == 0)
        {
            WriteBox.Focus();
            return;
        }

        if (PostList.SelectedIndex < 0)
            PostList.SelectedIndex = 0;

        // Forces the rows to be built. Just after ItemsSource changes, ContainerFromIndex can
        // return null, and then nothing would get the focus.
        PostList.UpdateLayout();
        (PostList.ItemContainerGenerator.ContainerFromIndex(PostList.SelectedIndex) as ListBoxItem)?.Focus();
    }

    /// Show whether someone is signed in, since that decides what they can do here.
    public void UpdateSignIn()
    {
        bool signedIn = SignIn is not null;

        SignInText.Visibility = SignInButton.Visibility = signedIn ? Visibility.Collapsed : Visibility.Visible;
        WriteHeading.Text = signedIn ? $"Write, as {SignIn!.Handle}" : "Write";
    }

    /// Load the station's hashtag posts from Mastodon.
    public async Task RefreshAsync()
    {
        if (loading)
            return;

        loading = true;

        try
        {
            // The fetch comes before any change to the list, so a failed fetch leaves the old rows
            // where they were.
            MastodonFeed feed = await Shared.Site.Client.GetMastodonAsync(Store.Settings.StationPosts);

            // Keeps the selection across the new ItemsSource. If the selected post is third in the
            // new list, index 2 is selected. If it is gone, the first row is selected, and in an
            // empty list nothing is (-1).
            string? keep = Selected?.Post.Id;
            PostsHeading.Text = $"#{feed.Hashtag} on Mastodon";

            List<Entry> entries = feed.Posts.Select(post => new Entry(post, feed.Hashtag)).ToList();
            // Read before ItemsSource is replaced, because replacing it removes the focused row. A
            // timer refresh then takes the focus back only if the list already had it.
            bool focused = PostList.IsKeyboardFocusWithin;
            PostList.ItemsSource = entries;

            int index = entries.FindIndex(entry => entry.Post.Id == keep);
            PostList.SelectedIndex = index >= 0 ? index : entries.Count > 0 ? 0 : -1;

            if (focused)
                FocusFirst();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            // The error text replaces the heading only when no posts are shown, so a failed
            // background refresh leaves the old posts in place without saying anything.
            if (PostList.Items.Count == 0)
                PostsHeading.Text = "The posts couldn't be loaded. Check your connection; F5 tries again.";
        }
        finally
        {
            // Cleared in finally so that a failed refresh doesn't block every later one.
            loading = false;
        }
    }

    /// Open the write box, perhaps with something already typed into it, and put the text cursor there.
    public void StartPost(string text = "")
    {
        replyingTo = null;
        ReplyingText.Visibility = Visibility.Collapsed;

        // An empty argument keeps whatever is already typed in the box.
        if (text.Length > 0)
            WriteBox.Text = text;

        WriteBox.Focus();
        WriteBox.CaretIndex = WriteBox.Text.Length;

        // Switches the main window's Areas selector to index 3 if it isn't already there.
        if (Window.GetWindow(this) is MainWindow window && window.Areas.SelectedIndex != 3)
            window.Areas.SelectedIndex = 3;
    }

    public void ReplyToSelected()
    {
        if (Selected is not { } entry)
            return;

        replyingTo = entry.Post;
        ReplyingText.Text = $"Replying to {entry.Name}: {entry.Text}";
        ReplyingText.Visibility = Visibility.Visible;

        // The author's handle is worked out against the station's server, or against a fixed
        // server address when no station is loaded.
        string handle = Mastodon.Handle(entry.Post.Account, Shared.Site.Station?.Mastodon.Server ?? "https://social.sytanex.com");

        // The mention is added only if the box doesn't already contain it, ignoring case, so
        // replying to the same person twice doesn't repeat it.
        if (!WriteBox.Text.Contains(handle, StringComparison.OrdinalIgnoreCase))
            WriteBox.Text = $"{handle} {WriteBox.Text}";

        WriteBox.Focus();
        WriteBox.CaretIndex = WriteBox.Text.Length;
        Announcer.Say($"Replying to {entry.Name}.");
    }

    private void WriteBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Control must be the only modifier held, so Ctrl+Shift+Enter is not taken as Post.
        if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control)
        {
            e.Handled = true;

            // The same as pressing Post, which can't be pressed while a post is still being sent.
            if (PostButton.IsEnabled)
                _ = PostAsync();

            return;
        }

        // Escape is handled only while replying, so at other times it goes on to other handlers.
        // The typed text and the mention stay in the box.
        if (e.Key == Key.Escape && replyingTo is not null)
        {
            e.Handled = true;
            replyingTo = null;
            ReplyingText.Visibility = Visibility.Collapsed;
            Announcer.Say("Not replying.");
        }
    }

    private async Task PostAsync()
    {
        string text = WriteBox.Text.Trim();

        if (text.Length == 0)
        {
            Announcer.Say("Write something first.");
            return;
        }

        // This can open the sign-in flow. If that is abandoned or fails, nothing is posted and the
        // text stays in the box.
        MastodonSignIn? signIn = await NeedSignIn();

        if (signIn is null)
            return;

        string hashtag = Shared.Site.Station?.Mastodon.Hashtag ?? "SytaNex";

        // Stops a second send. The Ctrl+Enter handler checks this same flag.
        PostButton.IsEnabled = false;

        try
        {
            string? replyId = null;

            // A reply needs the post's id on the signed-in server. If the post has no Url or can't
            // be found there, replyId stays null and the text goes out as a plain post announced
            // as "Posted."
            if (replyingTo?.Url is { } address)
            {
                MastodonStatus? onOurServer = await Find(signIn, address);
                replyId = onOurServer?.Id;
            }

            await Shared.Mastodon.PostAsync(signIn, Mastodon.WithHashtag(text, hashtag), replyId);

            WriteBox.Clear();
            replyingTo = null;
            ReplyingText.Visibility = Visibility.Collapsed;
            Announcer.Say(replyId is null ? "Posted." : "Reply posted.");

            // PostButton stays disabled through this delay and the refresh, since finally runs
            // only after both are done.
            await Task.Delay(TimeSpan.FromSeconds(3));
            await RefreshAsync();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // The text and the reply target are kept so the listener can try again.
            Announcer.Say("That couldn't be posted. Check your connection and try again.");
        }
        finally
        {
            PostButton.IsEnabled = true;
        }
    }

    /// The station's copy of a post someone selected, which is what boosting and favouriting act on.
    private async Task<MastodonStatus?> Find(MastodonSignIn signIn, string address)
    {
        // Cached by the post's Url. SignInAsync empties the cache so statuses from an earlier
        // account are never reused.
        if (statuses.TryGetValue(address, out MastodonStatus? known))
            return known;

        MastodonStatus? found = await Shared.Mastodon.FindAsync(signIn, address);

        // A lookup that finds nothing is not cached, so the next attempt looks again.
        if (found is not null)
            statuses[address] = found;

        return found;
    }

    /// Boost the selected post, or unboost it if that has been done already.
    public Task BoostSelected() => ActOnSelected(async (signIn, status, _) =>
    {
        if (status.Reblogged)
            await Shared.Mastodon.UnboostAsync(signIn, status);
        else
            await Shared.Mastodon.BoostAsync(signIn, status);

        // ActOnSelected stores the flipped copy, so the next press undoes this one without a
        // lookup. For example, Reblogged false calls BoostAsync, stores a copy with Reblogged
        // true, and says "Boosted."
        return (status with { Reblogged = !status.Reblogged }, status.Reblogged ? "Unboosted." : "Boosted.");
    });

    /// Favourite the selected post, or unfavourite it if that has been done already.
    public Task FavouriteSelected() => ActOnSelected(async (signIn, status, _) =>
    {
        if (status.Favourited)
            await Shared.Mastodon.UnfavouriteAsync(signIn, status);
        else
            await Shared.Mastodon.FavouriteAsync(signIn, status);

        return (status with { Favourited = !status.Favourited }, status.Favourited ? "Unfavourited." : "Favourited.");
    });

    /// Report the selected post to the moderators, with a comment if the listener gives one.
    private Task ReportSelected() => ActOnSelected(async (signIn, status, entry) =>
    {
        // Cancelling the dialog returns null, so ActOnSelected neither announces anything nor
        // changes the cache.
        ReportPostWindow window = new(entry.Name) { Owner = Window.GetWindow(this) };

        if (window.ShowDialog() != true)
            return null;

        await Shared.Mastodon.ReportAsync(signIn, status, window.Comment);
        return (status, $"{entry.Name}'s post was reported to the moderators.");
    });

    /// What acting on a post takes: the selected post, a signed-in account, and the post as that account's
    /// server knows it. The action gives the post's new state and what to say, or nothing when it wasn't done.
    private async Task ActOnSelected(Func<MastodonSignIn, MastodonStatus, Entry, Task<(MastodonStatus, string)?>> act)
    {
        // Only a selected post with a Url can be acted on; otherwise nothing happens and nothing
        // is said.
        if (Selected is not { Post.Url: { } address } entry)
            return;

        MastodonSignIn? signIn = await NeedSignIn();

        if (signIn is null)
            return;

        try
        {
            MastodonStatus? status = await Find(signIn, address);

            if (status is null)
            {
                Announcer.Say("That post couldn't be found on your Mastodon server.");
                return;
            }

            // Only an action that returns a result updates the cache and is announced. Network
            // failures from the action itself fall into the catch below.
            if (await act(signIn, status, entry) is var (now, said))
            {
                statuses[address] = now;
                Announcer.Say(said);
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            Announcer.Say("That couldn't be done. Check your connection and try again.");
        }
    }

    public void OpenSelected()
    {
        if (Selected?.Post.Url is { } address)
            Shared.OpenInBrowser(address);
    }

    private void CopySelected()
    {
        if (Selected is not { } entry)
            return;

        try
        {
            // Clipboard.SetText throws ExternalException when the clipboard can't be opened, for
            // example while another program is holding it.
            Clipboard.SetText($"{entry.Name}: {entry.Text}");
            Announcer.Say("Copied.");
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
            Announcer.Say("The text couldn't be copied. Try again.");
        }
    }

    /// The signed-in account, asking for one first if that has not been done yet.
    private async Task<MastodonSignIn?> NeedSignIn()
    {
        if (SignIn is { } account)
            return account;

        // SignIn is read again afterwards. It stays null if the dialog was cancelled, the flow
        // failed, or another sign-in was already running.
        await SignInAsync();
        return SignIn;
    }

    public async Task SignInAsync(string? serverName = null)
    {
        if (signingIn)
            return;

        // A caller that already knows the server name skips the dialog.
        if (serverName is null)
        {
            SignInWindow ask = new() { Owner = Window.GetWindow(this) };

            if (ask.ShowDialog() != true)
                return;

            serverName = ask.Server;
        }

        Uri? server = Mastodon.ServerAddress(serverName);

        if (server is null)
        {
            Announcer.Say("That isn't a server name. Try something like caneandable.social.");
            return;
        }

        signingIn = true;
        Announcer.Say("Your browser is opening your server's page. Allow SytaNex there, then come back.");

        try
        {
            // The browser step gets five minutes. Running out raises OperationCanceledException,
            // reported below as "Not signed in."
            using var cancel = new CancellationTokenSource(TimeSpan.FromMinutes(5));

            // The settings are saved only after the flow succeeds.
            Store.Settings.SignIn = await MastodonSignInFlow.RunAsync(Shared.Mastodon, server, cancel.Token);
            Store.Save();
            statuses.Clear();

            Announcer.Say($"Signed in as {Store.Settings.SignIn?.Handle}.");
        }
        catch (OperationCanceledException)
        {
            Announcer.Say("Not signed in.");
        }
        catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException)
        {
            Announcer.Say("That server couldn't be reached, or didn't allow the sign-in. Check its name and try again.");
        }
        finally
        {
            // Runs after every outcome of the flow, so the main window always shows the current
            // sign-in state.
            signingIn = false;
            (Window.GetWindow(this) as MainWindow)?.UpdateSignIn();
        }
    }

    private void PostList_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only bare letters act here, so key combinations with modifiers pass on untouched.
        if (Keyboard.Modifiers != ModifierKeys.None)
            return;

        switch (e.Key)
        {
            case Key.R: ReplyToSelected(); break;
            case Key.B: _ = BoostSelected(); break;
            case Key.F: _ = FavouriteSelected(); break;
            case Key.O: OpenSelected(); break;
            case Key.C: CopySelected(); break;
            // Other keys are left unhandled so the list's own navigation still works.
            default: return;
        }

        e.Handled = true;
    }

    private void PostList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // A right-click selects the row under the pointer first, so the menu acts on that row.
        if (e.OriginalSource is DependencyObject origin && ItemsControl.ContainerFromElement(PostList, origin) is ListBoxItem item)
            item.IsSelected = true;

        // With no row selected, the menu is not opened.
        if (Selected is null)
            e.Handled = true;
    }

    private void Reply_Click(object sender, RoutedEventArgs e) => ReplyToSelected();
    private void Boost_Click(object sender, RoutedEventArgs e) => _ = BoostSelected();
    private void Favourite_Click(object sender, RoutedEventArgs e) => _ = FavouriteSelected();
    private void Open_Click(object sender, RoutedEventArgs e) => OpenSelected();
    private void Copy_Click(object sender, RoutedEventArgs e) => CopySelected();
    private void ReportPost_Click(object sender, RoutedEventArgs e) => _ = ReportSelected();
    private void Post_Click(object sender, RoutedEventArgs e) => _ = PostAsync();
    private void SignIn_Click(object sender, RoutedEventArgs e) => _ = SignInAsync();

    /// One row of the list: who posted, what they said, and when.
    public sealed class Entry
    {
        public Entry(MastodonPost post, string hashtag)
        {
            Post = post;
            Name = Mastodon.OnAirName(post.Account);
            Text = Mastodon.WithoutHashtag(post.Text, hashtag);
        }

        public MastodonPost Post { get; }
        public string Name { get; }
        public string Text { get; }
        /// <summary>
        /// Worked out on every read, so the relative time stays current as the list sits.
        /// </summary>
        public string Time => When(Post.CreatedAt);

        /// <summary>
        /// For example, a reply by Ann saying "Hello" becomes "Ann, replying: Hello. just now".
        /// Text ending in "!" gets no added full stop, and empty text gets one.
        /// </summary>
        public string Spoken => $"{Name}{(Post.InReplyTo ? ", replying" : "")}: {Text}{(Text.Length > 0 && char.IsPunctuation(Text[^1]) ? "" : ".")} {Time}";

        private static string When(DateTimeOffset at)
        {
            // A gap under one minute, including a time in the future, gives "just now". Twenty
            // minutes gives Site.Duration(1200) followed by "ago". Earlier today gives "at" and
            // the short time; any other day gives the weekday, day, month and time.
            TimeSpan gap = DateTimeOffset.Now - at;

            if (gap.TotalMinutes < 1) return "just now";
            if (gap.TotalHours < 1) return $"{Site.Duration((int)gap.TotalSeconds)} ago";

            return at.ToLocalTime().Date == DateTime.Today
                ? $"at {at.ToLocalTime():t}"
                : at.ToLocalTime().ToString("ddd d MMM, t");
        }
    }
}
