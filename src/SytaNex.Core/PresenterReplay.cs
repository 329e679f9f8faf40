/*
 * Immutable value for one entry in a presenter's Replays list.
 */
namespace SytaNex;

/// <summary>
/// Audio is null unless a caller supplies it.
/// </summary>
public sealed record PresenterReplay(
	int Show,
	string Title,
	DateTimeOffset Aired,
	string Url,
	string? Audio = null);
