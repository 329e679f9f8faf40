namespace SytaNex;

/// <summary>One showing of an Escape! show at a moment in time.</summary>
/// <remarks>
/// A show's times are kept in the station's timezone; Start is that weekly time resolved against
/// the week being shown, so two showings of the same show are different instances.
/// </remarks>
public sealed record EscapeShowing(EscapeShow Show, DateTimeOffset Start, int Time = 0);
