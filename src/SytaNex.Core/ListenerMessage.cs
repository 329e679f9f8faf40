namespace SytaNex;

/// <summary>A note from a listener to a presenter: a name, an optional reply address, text or audio, and an optional About naming what the note is about.</summary>
public sealed class ListenerMessage
{
    /// <summary>Alias for whoever is currently on the air.</summary>
    public const string OnAir = "on-air";

    /// <summary>Legacy alias for the app target.</summary>
    public const string ToApp = "app";

    /// <summary>Legacy alias for the escape target.</summary>
    public const string ToEscape = "escape";

    /// <summary>
    /// The required modifier makes any object initializer that omits Name fail to compile.
    /// </summary>
    public required string Name { get; init; }

    public string? ReplyTo { get; init; }

    public string? Text { get; init; }

    /// <summary>
    /// Text and Audio are both nullable here, so a message may carry either one or both.
    /// </summary>
    public byte[]? Audio { get; init; }

    /// <summary>The target of the message; defaults to whoever is on the air.</summary>
    public string To { get; init; } = OnAir;

    public string? About { get; init; }

    /// <summary>The wire target for a presenter: the bare numeric id.</summary>
    public static string ToPresenter(Presenter presenter) => presenter.Id.ToString();
}
