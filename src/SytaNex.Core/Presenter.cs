namespace SytaNex;

/// <summary>
/// Presenter catalog entry. <see cref="Mastodon"/> is a full handle (user and server).
/// <see cref="Replays"/> is null by default.
/// </summary>
public sealed record Presenter(
	int Id,
	string Name,
	string Page,
	string Mastodon,
	string? Phone,
	bool CanMessage,
	IReadOnlyList<PresenterReplay>? Replays = null,
	bool CanVoiceMessage = true);
