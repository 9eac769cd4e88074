/*
 * Supplies the list of native token library paths. The list is loaded once per process from a JSON
 * manifest in the application's base directory or, failing that, built from defaults. GetInstance
 * returns that shared instance. GetDistinctLibraries reduces its entries to the paths for the
 * running operating system, and GetLibraryPaths keeps just the paths.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Common;

namespace Bootstrap;

/// <summary>
/// The list of native token libraries, read from a manifest file beside the application or,
/// when that is missing or unreadable, taken from built-in defaults.
/// </summary>
public sealed class NativeLibraryManifest
{
    /// <summary>
    /// Lazy runs Load at most once, on the first GetInstance, and shares the result across threads.
    /// </summary>
    private static readonly Lazy<NativeLibraryManifest> InstanceHolder = new(Load);

    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// If the JSON has no libraries property, the list stays empty. An empty list is used as is; it
    /// does not fall back to the defaults.
    /// </summary>
    [JsonPropertyName("libraries")]
    public List<NativeLibraryEntry> Libraries { get; init; } = new();

    /// <summary>Library paths for the current platform, without empty ones and without duplicates.</summary>
    public IEnumerable<(string Path, bool IsSystem)> GetDistinctLibraries() =>
        Libraries
            .Select(library => (Path: library.GetPathForPlatform(), library.IsSystem))
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Path))
            .Select(entry => (Path: entry.Path!, entry.IsSystem))
            .DistinctBy(entry => entry.Path, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Paths keep manifest order, and null or whitespace paths are dropped. Among paths equal
    /// ignoring case, the first entry wins together with its IsSystem flag.
    /// </summary>
    public IEnumerable<string> GetLibraryPaths() =>
        GetDistinctLibraries().Select(entry => entry.Path);

    public static NativeLibraryManifest GetInstance() => InstanceHolder.Value;

    private static NativeLibraryManifest Load()
    {
        var path = Path.Combine(AppContext.BaseDirectory, StringResources.GetString65());
        try
        {
            // Any exception while reading or parsing, such as malformed JSON or an unreadable
            // file, is swallowed and the defaults are used.
            if (File.Exists(path))
            {
                // Property names match case-insensitively. A file holding the JSON literal null
                // deserializes to null and falls through to the defaults.
                var manifest = JsonSerializer.Deserialize<NativeLibraryManifest>(File.ReadAllText(path), SerializerOptions);
                if (manifest is not null)
                {
                    return manifest;
                }
            }
        }
        catch
        {
        }

        return Default;
    }

    /// <summary>
    /// A new instance is built on each access, but only Load uses it. The system entries have no
    /// Windows path and are filtered out there, so on Windows the defaults give at most three
    /// paths.
    /// </summary>
    private static NativeLibraryManifest Default => new()
    {
        Libraries =
        [
            new NativeLibraryEntry
            {
                Name = StringResources.GetString66(),
                WindowsPath = StringResources.GetString67(),
                LinuxPath = StringResources.GetString68(),
                MacOsPath = StringResources.GetString69(),
            },
            new NativeLibraryEntry
            {
                Name = StringResources.GetString70(),
                WindowsPath = StringResources.GetString71(),
                LinuxPath = StringResources.GetString72(),
                MacOsPath = StringResources.GetString73(),
            },
            new NativeLibraryEntry
            {
                Name = StringResources.GetString74(),
                WindowsPath = StringResources.GetString75(),
                LinuxPath = StringResources.GetString76(),
                MacOsPath = StringResources.GetString77(),
            },
            new NativeLibraryEntry
            {
                Name = StringResources.GetString78(),
                IsSystem = true,
                LinuxPath = StringResources.GetString79(),
                MacOsPath = StringResources.GetString80(),
            },
            new NativeLibraryEntry
            {
                Name = StringResources.GetString78(),
                IsSystem = true,
                LinuxPath = StringResources.GetString81(),
                MacOsPath = StringResources.GetString82(),
            },
            new NativeLibraryEntry
            {
                Name = StringResources.GetString78(),
                IsSystem = true,
                LinuxPath = StringResources.GetString83(),
            },
        ],
    };
}
