namespace SytaNex;

/// <summary>What the station is playing, as this app reports it.</summary>
public static class OnAirType
{
  /// <summary>
  /// Each value is one of the now-playing types, and code matches them by exact string, so the
  /// spelling and case must stay as they are.
  /// </summary>
  public const string Show = "show";
  public const string Pot = "pot";
  public const string Dj = "dj";
  public const string None = "none";
}

/// <summary>The kinds of show the replays page can show.</summary>
public static class ShowKind
{
  public const string Live = "live";
  public const string PreRecorded = "pre-recorded";
  public const string Replay = "replay";
}

/// <summary>The order the replays page lists replays in.</summary>
public enum ReplaySort
{
  ByPresenter,
  ByDate,
}
