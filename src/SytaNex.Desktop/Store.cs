using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SytaNex.Desktop;

/// <summary>Who is signed in, and what is remembered.</summary>
public sealed class Settings
{
    /// <summary>
    /// Only ProtectedSignIn is written to the settings file.
    /// </summary>
    [JsonIgnore]
    public MastodonSignIn? SignIn
    {
        // The sign-in (whose access token grants the right to post as its owner) is stored under
        // Windows's protection for this user, not in plain view.
        get => UnprotectText(ProtectedSignIn) is { } text ? MastodonSignIn.FromJson(text) : null;
        set => ProtectedSignIn = value is null ? null : ProtectText(value.ToJson());
    }

    public string? ProtectedSignIn { get; set; }

    /// <summary>
    /// CurrentUser scope: only the same Windows user can unprotect it.
    /// </summary>
    static string ProtectText(string text) => Convert.ToBase64String(
        System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(text), null,
            System.Security.Cryptography.DataProtectionScope.CurrentUser));

    static string? UnprotectText(string? text)
    {
        if (text is null) return null;
        try
        {
            return System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(
                Convert.FromBase64String(text), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
        }
        catch (Exception failure) when (failure is System.Security.Cryptography.CryptographicException or FormatException)
        {
            // Unreadable or foreign text reads as not signed in.
            return null;
        }
    }

    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public bool AnnounceSongs { get; set; } = true;
    public bool StationPosts { get; set; }

    /// <summary>How the replays are listed.</summary>
    public ReplaySort ReplaySort { get; set; }

    public bool ReplayOldestFirst { get; set; }

    /// <summary>The sound devices, by Windows id; <see langword="null"/> is the Windows default.</summary>
    public string? PlayDevice { get; set; }
    public string? RecordDevice { get; set; }

    public double Volume { get; set; } = 1;

    /// <summary>The shows to be reminded of, 15 minutes before they start, by their ids; empty means none.</summary>
    public List<int> Reminders { get; set; } = [];

    /// <summary>Where the window was left.</summary>
    public WindowPlace? Window { get; set; }

    /// <summary>Where each replay is up to, by its path on this station.</summary>
    public Dictionary<string, int> ReplayPositions { get; set; } = [];
}

public static class Store
{
    /// <summary>SytaNex's Windows corner, in Windows's own place for such things.</summary>
    static readonly string Folder = Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.ApplicationData), "SytaNex", "Windows");

    static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public static Settings Settings { get; } = Load();

    static Settings Load()
    {
        try
        {
            // A file that holds JSON null also gives defaults. A corrupt or unreadable file falls
            // to the catch and starts fresh too.
            return JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(Folder, "settings.json")), Options) ?? new Settings();
        }
        catch (Exception failure) when (failure is IOException or JsonException or UnauthorizedAccessException)
        {
            return new Settings();   // The first run, before anything has been remembered
        }
    }

    /// <summary>Writes it down: the place of a write, so none of it is ever left half-written.</summary>
    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, "settings.json");
            // Written beside the real file and then moved over it, so a failure mid-write leaves
            // the previous settings whole.
            File.WriteAllText(path + ".new", JsonSerializer.Serialize(Settings, Options));
            File.Move(path + ".new", path, overwrite: true);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // Whatever was remembered up to the previous writing is what stays; the disc is never
            // left half-written, and nothing is lost but what was remembered since
        }
    }
}
