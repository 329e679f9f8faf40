/*
 * Fetches JSON documents from the station's site and posts messages, problem reports and push
 * settings, all through the one HttpClient handed to the constructor. Every download goes through
 * the private Get helper, which prefixes api/v1/ and reads the body with source-generated type
 * info from ApiJson.Default. Downloads let failures escape as exceptions. The message and push
 * methods turn network and parsing failures into a result, but let through a cancellation the
 * caller requested. The report method swallows network failures and any cancellation.
 */
namespace SytaNex;

using System.Net.Http.Json;
using System.Text.Json;

// Everything the apps use to talk to the station's site: downloads from
// its api/v1/ folder, messages about a show, problem reports and push
// registration.
//
// Each app passes in its own HttpClient.
public sealed class SytaNexClient
{
    public static readonly Uri LiveSite = new("https://sytanex.example/");

    private readonly HttpClient http;

    public SytaNexClient(HttpClient http)
    {
        this.http = http;

        // The caller's client is changed only when it has no base address. Relative paths resolve
        // by URI rules, so a base path needs a trailing slash or api/v1/ replaces its last
        // segment.
        if (this.http.BaseAddress is null)
        {
            this.http.BaseAddress = LiveSite;
        }
    }

    public Task<Station> GetStationAsync(CancellationToken ct = default) =>
        Get("station", ApiJson.Default.Station, ct);

    public Task<NowPlaying> GetNowPlayingAsync(CancellationToken ct = default) =>
        Get("now-playing", ApiJson.Default.NowPlaying, ct);

    public Task<Schedule> GetScheduleAsync(CancellationToken ct = default) =>
        Get("schedule", ApiJson.Default.Schedule, ct);

    public Task<EscapeSchedule> GetEscapeScheduleAsync(CancellationToken ct = default) =>
        Get("escape-schedule", ApiJson.Default.EscapeSchedule, ct);

    /// <summary>
    /// Builds an address without fetching it. For example, showId 12 with weekly set gives
    /// api/v1/calendar/12?repeat=weekly under the base address.
    /// </summary>
    public Uri CalendarAddress(int showId, bool weekly) =>
        new(http.BaseAddress, $"api/v1/calendar/{showId}" + (weekly ? "?repeat=weekly" : ""));

    public Uri EscapeCalendarAddress(int showId, int time, bool weekly) =>
        new(http.BaseAddress, $"api/v1/escape-calendar/{showId}/{time}" + (weekly ? "?repeat=weekly" : ""));

    /// <summary>
    /// The query string is added here, and Get then puts api/v1/ in front of it.
    /// </summary>
    public Task<MastodonFeed> GetMastodonAsync(bool includeAutomatic = false, CancellationToken ct = default) =>
        Get("mastodon" + (includeAutomatic ? "?automatic=1" : ""), ApiJson.Default.MastodonFeed, ct);

    public Task<HelpPage> GetHelpAsync(bool android = false, CancellationToken ct = default) =>
        Get("help" + (android ? "?device=android" : ""), ApiJson.Default.HelpPage, ct);

    public Task<WelcomePage> GetWelcomeAsync(bool android = false, CancellationToken ct = default) =>
        Get("welcome" + (android ? "?device=android" : ""), ApiJson.Default.WelcomePage, ct);

    /// <summary>
    /// Only the list inside the reply wrapper is returned, not the wrapper itself.
    /// </summary>
    public async Task<IReadOnlyList<Presenter>> GetFunGuysAsync(CancellationToken ct = default) =>
        (await Get("fun-guys", ApiJson.Default.FunGuysReply, ct)).FunGuys;

    public async Task<IReadOnlyList<Presenter>> GetReplaysAsync(CancellationToken ct = default) =>
        (await Get("replays?unscheduled=1", ApiJson.Default.ReplaysReply, ct)).Replays;

    /// <summary>
    /// The replay name is escaped so characters like spaces or &amp; stay inside the parameter,
    /// turning "a b&amp;c" into a%20b%26c.
    /// </summary>
    public async Task<IReadOnlyList<ReplayTrack>> GetReplayTracksAsync(string replay,
        CancellationToken ct = default) =>
        (await Get("replay-tracks?replay=" + Uri.EscapeDataString(replay),
            ApiJson.Default.ReplayTracksReply, ct)).Tracks;

    // Returns whether the message was sent, and otherwise the site's message
    // (or a generic one if the site couldn't be reached at all).
    public async Task<MessageResult> SendMessageAsync(ListenerMessage message, CancellationToken ct = default)
    {
        // The to and name fields are always sent. The optional fields below are added only when
        // they hold something other than whitespace.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(message.To), "to" },
            { new StringContent(message.Name), "name" },
        };

        if (!string.IsNullOrWhiteSpace(message.ReplyTo))
        {
            form.Add(new StringContent(message.ReplyTo), "reply_to");
        }

        if (!string.IsNullOrWhiteSpace(message.Text))
        {
            form.Add(new StringContent(message.Text), "text");
        }

        if (!string.IsNullOrWhiteSpace(message.About))
        {
            form.Add(new StringContent(message.About), "about");
        }

        // Audio is attached only when it has at least one byte, as a file named message.m4a of
        // type audio/mp4.
        if (message.Audio is { Length: > 0 })
        {
            var file = new ByteArrayContent(message.Audio);
            file.Headers.ContentType = new("audio/mp4");
            form.Add(file, "audio", "message.m4a");
        }

        try
        {
            using var response = await http.PostAsync("api/v1/message", form, ct);
            // The body is read before the status is checked, so a failing reply can still supply
            // its error text. A body that isn't JSON raises JsonException, which the catch below
            // handles.
            var reply = await response.Content.ReadFromJsonAsync(ApiJson.Default.MessageReply, ct);

            // Both conditions must hold, so a 200 reply whose Sent is false counts as a failure.
            if (response.IsSuccessStatusCode && reply?.Sent == true)
            {
                return new MessageResult(true, reply.To, null, (int)response.StatusCode);
            }

            return new MessageResult(
                false,
                null,
                reply?.Error ?? "Your message couldn't be sent. Please try again later.",
                (int)response.StatusCode);
        }
        catch (Exception ex) when (
            ex is HttpRequestException or JsonException or NotSupportedException
            || (ex is TaskCanceledException && !ct.IsCancellationRequested))
        {
            // Status 0 marks that no HTTP reply was received. A TaskCanceledException from the
            // caller's own token is not caught, but a timeout ends up here.
            return new MessageResult(
                false,
                null,
                "SytaNex couldn't be reached. Check your connection and try again.",
                0);
        }
    }

    public async Task SendReportAsync(ProblemReport report, CancellationToken ct = default)
    {
        // Best effort - a failure to send the report shouldn't interrupt
        // what the user was doing.
        try
        {
            // The response is disposed at once and its status is ignored, so an error reply passes
            // unnoticed.
            using var _ = await http.PostAsJsonAsync("api/v1/report", report, ApiJson.Default.ProblemReport, ct);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or NotSupportedException)
        {
        }
    }

    public Task<BlogPost> GetBlogLatestAsync(CancellationToken ct = default) =>
        Get("blog-latest", ApiJson.Default.BlogPost, ct);

    public async Task<bool> SetPushAsync(string token, bool on, CancellationToken ct = default)
    {
        // The on flag travels as "1" or "0".
        using var form = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("token", token),
            new KeyValuePair<string, string>("on", on ? "1" : "0"),
        });

        try
        {
            using var response = await http.PostAsync("api/v1/push", form, ct);

            // Only a 2xx status counts as success, and the body is never read.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (
            ex is HttpRequestException or NotSupportedException
            || (ex is TaskCanceledException && !ct.IsCancellationRequested))
        {
            return false;
        }
    }

    /// <summary>
    /// GetFromJsonAsync throws HttpRequestException on a non-success status. A body of null becomes
    /// a JsonException that names the path.
    /// </summary>
    private async Task<T> Get<T>(string path, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> type,
        CancellationToken ct) =>
        await http.GetFromJsonAsync("api/v1/" + path, type, ct)
        ?? throw new JsonException($"The site sent an empty reply for {path}.");
}
