namespace SytaNex;

/// <summary>
/// A single status, the fields the widget uses.
/// </summary>
public sealed record MastodonStatus(
    string Id,
    MastodonAccount Account,
    bool Favourited = false,
    bool Reblogged = false);
