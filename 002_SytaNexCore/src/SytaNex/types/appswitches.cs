namespace SytaNex;

public record AppSwitches(bool ReplayAudioFix = false, bool VoiceMessages = true, bool Replays = true, bool Pause = true,
    bool ReplaysAvailable = false, bool EscapeMessages = false, bool BlogNotifications = false);
