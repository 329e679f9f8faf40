using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace SytaNex.Desktop;

/// <summary>
/// Signing in to Mastodon the way every Mastodon client does it:
/// register this copy of the app with the server, send the person's
/// own browser to the server's sign-in page, catch the server sending
/// them back to a private address this app was listening on, then
/// swap the code you came back with for a permission to post.
///
/// The person's Mastodon password never comes to this program:
/// it's typed into the server's own page, and the server answers
/// whether to give one back at all.
/// </summary>
public static class MastodonSignInFlow
{
    public static async Task<MastodonSignIn> RunAsync(MastodonClient client, Uri server, CancellationToken ct)
    {
        // Port 0 lets Windows pick a free port, and on the loopback address only this machine can
        // reach it.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // The port has to be known before registering, because the address the server sends
            // the browser back to carries it.
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            var app = await client.RegisterAsync(server, $"http://127.0.0.1:{port}/", ct);

            // A fresh random value for this sign-in only. The server hands it back unchanged, so
            // an answer without it came from somewhere else.
            var state = Guid.NewGuid().ToString("N");
            // UseShellExecute opens the address in the person's default browser rather than trying
            // to run it as a program.
            Process.Start(new ProcessStartInfo(MastodonClient.AuthorizeAddress(app, state).ToString()) { UseShellExecute = true });

            // The server sends the person's browser to the same
            // address with the answer on it: a code to swap for a
            // permission, or an error, or the person sending the
            // page back unsigned in. Anything else that reaches this
            // port - another program, a page left over from before -
            // is answered with a 404, and we go on waiting.
            while (true)
            {
                using var tcp = await listener.AcceptTcpClientAsync(ct);
                using var stream = tcp.GetStream();
                // Only the request line is read, as in "GET /?code=abc&state=xyz HTTP/1.1". A
                // connection that closes before sending one reads as empty, which lands on "/"
                // with no state and gets the 404.
                var request = await new StreamReader(stream, Encoding.ASCII, leaveOpen: true).ReadLineAsync(ct) ?? "";
                var words = request.Split(' ');
                var path = words.Length >= 2 ? words[1] : "/";
                // The query is everything after the first '?'. With no '?' the query is empty, so
                // there's no state either.
                var query = HttpUtility.ParseQueryString(path.Contains('?') ? path[(path.IndexOf('?') + 1)..] : "");

                // A missing state reads as null, which never equals the Guid string.
                var ours = query["state"] == state;
                var code = ours ? query["code"] : null;

                // The browser gets its page before the code is swapped or the sign-in is given up,
                // so it's answered whichever way this ends.
                await ReplyAsync(stream, ours
                    ? code is null
                        ? "You didn't allow it, so SytaNex isn't signed in. You can close this page."
                        : "You're signed in. You can close this page and go back to SytaNex."
                    : null, ct);

                if (!ours) continue;
                // The server came back with our state but no code: the person declined, and the
                // sign-in ends as cancelled.
                if (code is null) throw new OperationCanceledException("Sign-in wasn't allowed.");
                return await client.FinishSignInAsync(app, code, ct);
            }
        }
        finally { listener.Stop(); }
    }

    private static async Task ReplyAsync(Stream stream, string? message, CancellationToken ct)
    {
        var body = message is null ? "" : "<!doctype html><html lang=\"en\"><meta charset=\"utf-8\"><title>SytaNex</title><h1>" + System.Net.WebUtility.HtmlEncode(message) + "</h1></html>";
        // Content-Length counts UTF-8 bytes, not characters. Connection: close ends the connection
        // after this one answer, since only one line of each request is read.
        var text = $"HTTP/1.1 {(message is null ? "404 Not Found" : "200 OK")}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}";
        await stream.WriteAsync(Encoding.UTF8.GetBytes(text), ct);
    }
}

/// <summary>
/// Send a message to a presenter, the station's team, or the app's
/// maker: a name, a way to reply, and what to say, typed or recorded.
/// The reply goes to the email address given, if there is one.
/// </summary>
public partial class MessageWindow : Window
{
    // How long a voice message can be: a longer one than this would
    // be more recording than anyone meant to put in.

    private static readonly TimeSpan Longest = TimeSpan.FromMinutes(3);

    private readonly string to;
    private MediaCapture? capture;
    private InMemoryRandomAccessStream? recording;
    private byte[]? audio;
    private DateTimeOffset recordStarted;
    private readonly DispatcherTimer limitTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private MediaPlayer? review;
    /// <summary>
    /// Set only when this window paused the live program for a recording, so the live program is
    /// set going again only then.
    /// </summary>
    private bool resumeLive;

    public MessageWindow(Presenter? presenter, string to)
    {
        InitializeComponent();
        this.to = to;
        NameBox.Text = Store.Settings.Name;
        EmailBox.Text = Store.Settings.Email;

        // A presenter who takes voice messages, unless the station has voice off: otherwise typed words only.
        VoicePanel.Visibility = presenter is not null && presenter.CanVoiceMessage && Shared.Site.Station?.App?.VoiceMessages != false
            ? Visibility.Visible
            : Visibility.Collapsed;

        if (to == ListenerMessage.ToApp)
        {
            Title = "Report a problem";
            AboutText.Text = "Tell the app's maker what went wrong, and what you were doing. Your Windows version and the app's version go with it.";
            MessageLabel.Content = "_What happened:";
        }
        else if (to == ListenerMessage.ToEscape)
        {
            Title = "Contact Mushroom Escape";
            AboutText.Text = "Your message goes to the Mushroom Escape team.";
        }
        else
        {
            Title = "Get in touch with " + presenter?.Name;
            AboutText.Text = to == ListenerMessage.OnAir
                ? "Your message goes to " + presenter?.Name + ", who's on air now."
                : "Your message goes to " + presenter?.Name + ".";
        }

        // The messages the site will actually take: a longer one
        // wouldn't be kept or sent, so none is longer than this.
        if (Shared.Site.Station?.TextMaxLength is > 0 and var longest)
            MessageBox.MaxLength = longest;

        // The limit is checked only on these one-second ticks, so a recording can run up to about
        // a second past Longest.
        limitTimer.Tick += async (_, _) =>
        {
            var elapsed = DateTimeOffset.Now - recordStarted;
            VoiceText.Text = "Recording: " + Site.Duration((int)elapsed.TotalSeconds) + ".";
            if (elapsed >= Longest)
            {
                Announcer.Say("That's the longest a voice message can be.");
                await StopRecording();
            }
        };

        // Goes straight to the message when the name is already remembered.
        Loaded += (_, _) => (NameBox.Text.Length == 0 ? NameBox : MessageBox).Focus();
        // Closed can't wait, so the recording is stopped without waiting. IsLoaded is false by
        // then, so StopRecording leaves the controls alone.
        Closed += (_, _) => { ForgetReview(); _ = StopRecording(); };
    }

    private async void Record_Click(object sender, RoutedEventArgs e)
    {
        // The same button starts a recording and stops it.
        if (capture is not null) { await StopRecording(); return; }

        // The old recording's player is let go before this recording replaces what it would play.
        ForgetReview();
        try
        {
            capture = new MediaCapture();
            // When no device is found, the id is empty, which leaves the choice of microphone to
            // Windows.
            var device = await SoundDevices.FindAsync(Store.Settings.RecordDevice);
            await capture.InitializeAsync(new()
            {
                StreamingCaptureMode = StreamingCaptureMode.Audio,
                AudioDeviceId = device?.Id ?? "",
            });
            recording = new InMemoryRandomAccessStream();
            // A live program's audio while the recording is going
            // would be the recording's own: set it aside until the
            // recording stops.
            if (Shared.Player.IsPlaying) { resumeLive = true; Shared.Player.Pause(); }
            await capture.StartRecordToStreamAsync(MediaEncodingProfile.CreateM4a(AudioEncodingQuality.Medium), recording);
            // Timed from when recording has actually started, so setup time doesn't count against
            // the limit.
            recordStarted = DateTimeOffset.Now;
            limitTimer.Start();
            RecordButton.Content = "Stop _recording";
            Announcer.Say("Recording. Press Stop recording when you've finished.");
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or COMException or InvalidOperationException)
        {
            // The recording library throws whatever Windows said:
            // "no microphone at all", "a microphone, but Windows
            // won't give it to apps", and "something else is using
            // it". A human would call every one of them "it didn't
            // work", so that's what it gets said back as.
            capture?.Dispose();
            // Cleared so the button starts afresh next time and StopRecording has nothing to stop.
            capture = null;
            // The live program was paused just before the start that failed, so set it going
            // again.
            if (resumeLive) { resumeLive = false; Shared.Player.TogglePlay(); }
            VoiceText.Text = "Your microphone couldn't be used. Check that one is plugged in, and that Windows lets apps use it (Settings, Privacy and security, Microphone).";
            Announcer.Say(VoiceText.Text);
        }
    }

    // Stopping is by program as well as by the button: the recording
    // has a time limit, and that reaches this by the timer firing.

    private async Task StopRecording()
    {
        if (capture is null) return;
        // The timer is stopped first, so a tick during the awaits below can't begin a second stop.
        limitTimer.Stop();
        try
        {
            await capture.StopRecordAsync();
            var bytes = new byte[recording!.Size];
            // Writing left the stream at its end, and reading from there would give nothing.
            recording.Seek(0);
            await recording.ReadAsync(bytes.AsBuffer(), (uint)bytes.Length, InputStreamOptions.None);
            audio = bytes;
        }
        // A recording that ends without anything being captured
        // throws about it.
        catch (COMException) { audio = null; }
        // The capture is let go whether or not anything was captured.
        capture.Dispose();
        capture = null;

        // The recording has ended, whoever ended it: set the live
        // program going again, and show what was recorded.
        if (resumeLive) { resumeLive = false; Shared.Player.TogglePlay(); }
        if (!IsLoaded) return;      // this window stopped the recording as it went

        RecordButton.Content = audio is null ? "_Record a voice message" : "_Record it again";
        ListenButton.Visibility = DiscardButton.Visibility = audio is null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        var taken = DateTimeOffset.Now - recordStarted;
        VoiceText.Text = audio is null ?
            "The recording didn't work. Try again." :
            "Voice message recorded, " + Site.Duration((int)taken.TotalSeconds) + ".";
        Announcer.Say(VoiceText.Text);
        if (audio is not null) ListenButton.Focus();
    }

    private void ForgetReview()
    {
        if (review is not null)
        {
            // Pausing or disposing a player that has already failed or gone can throw. Either way,
            // it's let go.
            try { review.Pause(); review.Dispose(); }
            catch (Exception ex) when (ex is COMException or ObjectDisposedException) { }
        }
        review = null;
        // Also called from Closed, when the button isn't there to change.
        if (IsLoaded) ListenButton.Content = "_Listen to it";
    }

    private async void Listen_Click(object sender, RoutedEventArgs e)
    {
        if (audio is null) return;
        try
        {
            // There's one player per recording, kept for listening again. ForgetReview drops it
            // whenever the recording changes.
            if (review is null)
            {
                var stream = new InMemoryRandomAccessStream();
                await stream.WriteAsync(audio.AsBuffer());
                // Rewound to the start, or the player would find the stream at its end.
                stream.Seek(0);

                var player = new MediaPlayer();
                player.AudioDevice = await SoundDevices.FindAsync(Store.Settings.PlayDevice);
                player.Volume = double.Clamp(Store.Settings.Volume, 0, 1);
                // The recording was made with the M4a profile, which is audio/mp4.
                player.Source = Windows.Media.Core.MediaSource.CreateFromStream(stream, "audio/mp4");
                review = player;
                // MediaEnded comes on another thread, and the button can only be changed on this
                // window's thread.
                review.MediaEnded += (_, _) => Dispatcher.BeginInvoke(() => ListenButton.Content = "_Listen to it");
            }

            var session = review.PlaybackSession;
            if (session.PlaybackState == MediaPlaybackState.Playing)
            {
                review.Pause();
                ListenButton.Content = "_Listen to it";
            }
            else
            {
                // Every listen starts from the beginning, not where the last one stopped.
                session.Position = TimeSpan.Zero;
                review.Play();
                ListenButton.Content = "Stop _listening";
            }
        }
        catch (Exception ex) when (ex is COMException or InvalidOperationException)
        {
            ForgetReview();
            VoiceText.Text = "The recording couldn't be played back. You can still send it.";
            Announcer.Say(VoiceText.Text);
        }
    }

    // Throw the recording away: useful after listening to it and
    // deciding a second go is better than sending it.

    private void Discard_Click(object sender, RoutedEventArgs e)
    {
        ForgetReview();
        audio = null;
        ListenButton.Visibility = DiscardButton.Visibility = System.Windows.Visibility.Collapsed;
        RecordButton.Content = "_Record a voice message";
        VoiceText.Text = "Voice message discarded.";
        Announcer.Say(VoiceText.Text);
        RecordButton.Focus();
    }

    private async void Send_Click(object sender, RoutedEventArgs e)
    {
        // A recording still going is finished first, so it's part of what's sent.
        if (capture is not null) await StopRecording();
        // Trimmed, so a name or message of spaces only counts as none.
        var name = NameBox.Text.Trim();
        var text = MessageBox.Text.Trim();

        if (name.Length == 0)
        {
            Say("Please give your name.", NameBox);
            return;
        }
        if (text.Length == 0 && audio is null)
        {
            Say(VoicePanel.IsVisible
                ? "Write a message or record a voice message first."
                : "Write a message first.", MessageBox);
            return;
        }

        // Check the limits this server admits before trying them, so
        // "too long" isn't silence from the server.
        if (audio is not null && Shared.Site.Station?.AudioMaxBytes is > 0 and var cap && audio.Length > cap)
        {
            Say("The voice message is too long to send. Record a shorter one.", RecordButton);
            return;
        }

        // Remembered before sending, so they're kept even if sending fails.
        Store.Settings.Name = name;
        Store.Settings.Email = EmailBox.Text.Trim();
        Store.Save();

        // Not clickable while sending, so one click sends one message.
        SendButton.IsEnabled = false;
        Announcer.Say("Sending…");
        if (to == ListenerMessage.ToApp)
        {
            // Added before the length cut below, so this note counts toward the limit and can
            // itself be cut short.
            if (App.LatestProblem() is { } problem) text += "\n\nThe latest problem the app noted:\n" + problem;
        }
        // With a limit of 500, a 620-character message is sent as its first 500 characters.
        if (Shared.Site.Station?.TextMaxLength is > 0 and var longest && text.Length > longest)
            text = text[..longest];

        var result = await Shared.Site.Client.SendMessageAsync(new ListenerMessage()
        {
            To = to,
            Name = name,
            ReplyTo = Store.Settings.Email,
            Text = text.Length > 0 ? text : null,
            Audio = audio,
            About = to == ListenerMessage.ToApp ? "Windows app version " + Updates.Running + ", " + Environment.OSVersion.VersionString : null,
        }, CancellationToken.None);
        SendButton.IsEnabled = true;

        if (result.Sent)
        {
            Announcer.Say(to == ListenerMessage.ToApp
                ? "Thanks: your report has been sent."
                : "Message sent" + (result.To is not null ? " to " + result.To : "") + ".");
            // Setting DialogResult closes the window.
            DialogResult = true;
        }
        else
        {
            Say(result.Error ?? "Your message couldn't be sent. Please try again later.", MessageBox);
        }
    }

    private void Say(string message, UIElement focus)
    {
        // Owned by this window, so it stays in front of it.
        System.Windows.MessageBox.Show(this, message, Title);
        focus.Focus();
    }
}
