using System.Net.Http.Json;
using System.Text.Json;

namespace SytaNex;

/// <summary>Status of a Mastodon account.</summary>
/// <param name="Avatar">The avatar of this account.</param>
/// <param name="DisplayName">The nickname of this account.</param>
/// <param name="Username">The Mastodon username of this account.</param>
/// <param name="Followers">The number of followers this account has.</param>
public record MastodonAccount(Uri Avatar, string DisplayName, string Username, int Followers)
{
    /// <summary>Get the complete account name in the format user@server.</summary>
    public string FullName => Username + "@fedi.example";

    /// <summary>Get the URL for this account.</summary>
    public Uri ProfileUrl => new Uri("https://fedi.example/@" + Username);
}

/// <summary>Keeps track of statuses made by a Mastodon account.</summary>
/// <param name="Text">Status text content.</param>
/// <param name="Date">Date when the status was posted.</param>
public record MastodonPost(Uri Avatar, string user, Uri url, string TimeString, DateTimeOffset Date, string Text, Uri HtmlText);

/// <summary>Keeps track of a Mastodon 4XX error.</summary>
/// <param name="Error">Error description.</param>
public record MastodonError(string Error);

/// <summary>Additional information about a Mastodon instance.</summary>
/// <param name="StatusesCount">Number of statuses on the server.</param>
/// <param name="UsersCount">Number of users on the server.</param>
/// <param name="DomainCount">Number of domains being federated with.</param>
/// <param name="Version">Mastodon version running on the instance.</param>
public record MastodonInfo(int StatusesCount, int UsersCount, int DomainCount, string Version);
