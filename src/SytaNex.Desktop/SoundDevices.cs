using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;

namespace SytaNex.Desktop;

/// <summary>The sound devices this computer has, and ones opened by their Windows ids.</summary>
public sealed record SoundDevice(string? Id, string Name)
{
    public override string ToString() => Name;
}

public static class SoundDevices
{
    /// <summary>The outputs, with the Windows default first.</summary>
    public static async Task<IReadOnlyList<SoundDevice>> OutputsAsync() => await ListAsync(MediaDevice.GetAudioRenderSelector());

    /// <summary>The microphones, with the Windows default first.</summary>
    public static async Task<IReadOnlyList<SoundDevice>> MicrophonesAsync() => await ListAsync(MediaDevice.GetAudioCaptureSelector());

    static async Task<IReadOnlyList<SoundDevice>> ListAsync(string selector)
    {
        // The default entry has a null id and always comes first, so the list is never empty.
        List<SoundDevice> devices = [new SoundDevice(null, "The Windows default")];
        try
        {
            var found = await DeviceInformation.FindAllAsync(selector);
            // Disabled devices are left out, and the rest are sorted by name after the default.
            devices.AddRange(found.Where(d => d.IsEnabled).OrderBy(d => d.Name).Select(d => new SoundDevice(d.Id, d.Name)));
        }
        catch (Exception) { }
        return devices;
    }

    /// <summary>A device by its Windows id, or <see langword="null"/> when there is no such one any more.</summary>
    public static async Task<DeviceInformation?> FindAsync(string? id)
    {
        // A null id stands for the Windows default, so there is nothing to look up.
        if (id is null) return null;
        try { return await DeviceInformation.CreateFromIdAsync(id); }
        catch (Exception) { return null; }
    }
}
