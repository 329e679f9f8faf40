/*
 * Immutable records that nest into one snapshot of what is currently playing on two outlets, each
 * with its show and song.
 */
namespace SytaNex;

public sealed record NowPlaying(
    SytaNexNow Sytanex,
    EscapeNow Escape);

public sealed record SytaNexNow(
    string Type,
    NowShow Show,
    Presenter Presenter,
    string Song,
    bool CanMessage);

public sealed record NowShow(
    string Title,
    string Kind,
    bool GuestHost);

public sealed record EscapeNow(
    EscapeNowShow Show,
    string Song,
    IReadOnlyList<EscapeTitle>? Titles = null);

public sealed record EscapeTitle(
    string Title,
    DateTimeOffset Start);

public sealed record EscapeNowShow(
    string Title,
    string Page);
