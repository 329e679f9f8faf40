namespace SytaNex;

// A report about something going wrong in one of the apps.
public sealed record ProblemReport(string Version, string Device, string Message, string Detail);
