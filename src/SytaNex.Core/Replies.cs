namespace SytaNex;

/// <summary>The presenter list as it comes on the wire.</summary>
internal sealed record FunGuysReply(IReadOnlyList<Presenter> FunGuys);

/// <summary>The replay list as it comes on the wire.</summary>
internal sealed record ReplaysReply(IReadOnlyList<Presenter> Replays);

/// <summary>One line of a track list: the playback second this song starts at and its label.</summary>
public sealed record ReplayTrack(int At, string Song);

/// <summary>A replay's track list (<c>{ tracks }</c> on the wire).</summary>
internal sealed record ReplayTracksReply(IReadOnlyList<ReplayTrack> Tracks);
