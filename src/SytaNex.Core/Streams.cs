namespace SytaNex;

/// <summary>
/// Stream URLs for the two channels. The time-shift streams are optional.
/// </summary>
public sealed record Streams(
	string Sytanex,
	string Escape,
	string? SytanexTimeshift = null,
	string? EscapeTimeshift = null);
