using System.Text.Json.Serialization;
using Common;

namespace Bootstrap;

/// <summary>
/// A native token library with its path on each operating system.
/// </summary>
public sealed class NativeLibraryEntry
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = StringResources.GetString54();

    [JsonPropertyName("windows")]
    public string? WindowsPath { get; init; }

    [JsonPropertyName("linux")]
    public string? LinuxPath { get; init; }

    [JsonPropertyName("macos")]
    public string? MacOsPath { get; init; }

    [JsonPropertyName("system")]
    public bool IsSystem { get; init; }

    /// <summary>Returns the path for the current operating system, or null when none applies.</summary>
    public string? GetPathForPlatform()
    {
        // Checked in a fixed order, and exactly one platform check can succeed.
        if (OperatingSystem.IsWindows())
        {
            return WindowsPath;
        }

        if (OperatingSystem.IsMacOS())
        {
            return MacOsPath;
        }

        if (OperatingSystem.IsLinux())
        {
            return LinuxPath;
        }

        // Other platforms get no path, so every entry is skipped there.
        return null;
    }
}
