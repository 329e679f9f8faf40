namespace SytaNex;

/// <summary>
/// Feature switches for the app. Every switch has a default value.
/// </summary>
public sealed record AppSwitches(
	bool ReplayAudioFix = false,
	bool VoiceMessages = true,
	bool Replays = true,
	bool Pause = true,
	bool ReplaysAvailable = false,
	bool EscapeMessages = false,
	bool BlogNotifications = false);
