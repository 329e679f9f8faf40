namespace SytaNex;

/// <param name="Acct">"user" for the home instance, "user@host" otherwise</param>
public sealed record MastodonAccount(string Acct, string DisplayName, string Url, string? Id = null)
{
	/// <summary>
	/// Blank display names fall back to the account handle.
	/// </summary>
	public string Name => string.IsNullOrWhiteSpace(DisplayName) ? Acct : DisplayName;
}
