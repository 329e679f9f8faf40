namespace SytaNex;

/// <summary>One entry from the station's newsroom feed.</summary>
public sealed record BlogPost(int? Id, string Title, string Url);
