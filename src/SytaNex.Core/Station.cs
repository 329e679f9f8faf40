namespace SytaNex;

/// <summary>
/// What this station is and where its files live.
/// </summary>
/// <param name="Timezone">The station's time zone.</param>
/// <param name="Streams">Where the streams are.</param>
/// <param name="Mastodon">The station's Mastodon details.</param>
/// <param name="AudioMaxBytes">The largest audio file that will be posted.</param>
/// <param name="TextMaxLength">The longest text that will be posted.</param>
/// <param name="App">Switches and messages, if any.</param>
/// <param name="Tutorial">The station's tutorial, if any.</param>
public sealed record Station(
    string Timezone,
    Streams Streams,
    MastodonInfo Mastodon,
    long AudioMaxBytes,
    int TextMaxLength,
    AppSwitches? App = null,
    Tutorial? Tutorial = null)
{
    /// <summary>
    /// These declarations replace the properties the record would generate. Each initializer copies
    /// the constructor parameter of the same name, so dropping "= AudioMaxBytes" would leave the
    /// property at zero whatever was passed.
    /// </summary>
    public long AudioMaxBytes { get; init; } = AudioMaxBytes;

    public int TextMaxLength { get; init; } = TextMaxLength;

    /// <summary>
    /// The same holds here: without the initializer, App stays null even when one is given.
    /// </summary>
    public AppSwitches? App { get; init; } = App;

    public Tutorial? Tutorial { get; init; } = Tutorial;
}

/// <summary>
/// Where a station's tutorial is and its chapters, in order.
/// </summary>
/// <param name="Url">Where the tutorial is kept.</param>
/// <param name="Chapters">Each chapter, in order.</param>
/// <param name="Changed">When the tutorial last changed, if known.</param>
public sealed record Tutorial(string Url, IReadOnlyList<TutorialChapter> Chapters, DateTimeOffset? Changed = null);

/// <summary>
/// A chapter of the tutorial: where it starts and its title.
/// </summary>
public sealed record TutorialChapter(int Start, string Title);
