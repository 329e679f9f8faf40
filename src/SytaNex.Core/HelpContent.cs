namespace SytaNex;

/// <summary>A block of help text: its type, its inline runs, and optionally ordered list items.</summary>
public sealed record HelpBlock(string Type, IReadOnlyList<HelpRun>? Text = null, bool Ordered = false, IReadOnlyList<IReadOnlyList<HelpRun>>? Items = null);

/// <summary>A span of inline text, optionally bold and optionally linked.</summary>
public sealed record HelpRun(string Text, bool Bold = false, string? Link = null);

/// <summary>What the clients show: the welcome, the latest version's "What's New" if there is one, and when the welcome last changed.</summary>
public sealed record WelcomePage(IReadOnlyList<HelpBlock> Welcome, WhatsNew? WhatsNew = null, DateTimeOffset? Changed = null);

/// <summary>A version's "What's New" blocks.</summary>
public sealed record WhatsNew(string Version, IReadOnlyList<HelpBlock> Blocks);
