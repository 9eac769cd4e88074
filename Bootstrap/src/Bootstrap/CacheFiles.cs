using System.Security.Cryptography;
using System.Text;

namespace Bootstrap;

/// <summary>
/// Keeps the activated licence token of each origin on disk, so a later start can restore it.
/// The caller validates a token again whenever it reads one.
/// </summary>
public static class CacheFiles
{
    private static readonly string Folder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Security", "licenses");

    /// <summary>The token cached for the origin, or null when there is none.</summary>
    public static string? ReadCache(string? origin)
    {
        var path = PathFor(origin);
        return path is not null && File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public static void WriteCache(string? origin, string token)
    {
        var path = PathFor(origin);
        if (path is null) return;
        Directory.CreateDirectory(Folder);
        File.WriteAllText(path, token);
    }

    public static void RemoveCache(string? origin)
    {
        var path = PathFor(origin);
        if (path is not null && File.Exists(path)) File.Delete(path);
    }

    // One file per origin, named by the SHA-256 of the origin so any origin text is a safe name.
    private static string? PathFor(string? origin) => string.IsNullOrEmpty(origin)
        ? null
        : Path.Combine(Folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(origin))) + ".token");
}
