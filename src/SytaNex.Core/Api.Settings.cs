namespace SytaNex;

public partial class Api
{
    /// <summary>Should the user be challenged by the four funguys in the server chat?</summary>
    /// <param name="challenge">Desired setting.</param>
    /// <param name="cancellation">Operation cancellation token, if any</param>
    /// <remarks>The setting is on the user-account level, i.e. the user can't turn this option on or off per device or session.</remarks>
    public async Task SetChallenge(bool challenge, CancellationToken cancellation = default)
    {
        using (var writer = CreateWriter("chat"))
        {
            writer.WriteStartObject();
            writer.WriteBoolean("challenge", challenge);
            writer.WriteEndObject();
        }
        // The using block ends first so the writer has finished writing into _writeBuffer before
        // its contents are sent.
        await Client.PatchAsync(_writeBuffer.WrittenMemory, cancellation);
    }

    /// <summary>
    /// All four switches are always sent, so a caller that passes only some of them also sets the
    /// rest to these defaults.
    /// </summary>
    public async Task SetAppSwitches(
        bool replayAudioFix = false,
        bool voiceMessages = true,
        bool replays = true,
        bool pause = true,
        CancellationToken cancellation = default)
    {
        using (var writer = CreateWriter("app_switches"))
        {
            writer.WriteStartObject();
            writer.WriteBoolean("replay_audio_fix", replayAudioFix);
            writer.WriteBoolean("voice_messages", voiceMessages);
            writer.WriteBoolean("replays", replays);
            writer.WriteBoolean("pause", pause);
            writer.WriteEndObject();
        }
        await Client.PatchAsync(_writeBuffer.WrittenMemory, cancellation);
    }
    /// <summary>
    /// The body carries only blog_notifications under app_switches; none of the four switches of
    /// SetAppSwitches is written.
    /// </summary>
    public async Task SetBlogNotifications(bool blogNotifications = false, CancellationToken cancellation = default)
    {
        using (var writer = CreateWriter("app_switches"))
        {
            writer.WriteStartObject();
            writer.WriteBoolean("blog_notifications", blogNotifications);
            writer.WriteEndObject();
        }
        await Client.PatchAsync(_writeBuffer.WrittenMemory, cancellation);
    }
}
