namespace SytaNex.Desktop;

/// <summary>Where a window was, and whether it was maximised.</summary>
public sealed record WindowPlace(double Left, double Top, double Width, double Height, bool Maximized);
