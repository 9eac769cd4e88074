/*
 * Drives the host's licence gate through _senderOrigin: web origins without a licence get the
 * fixed NoLicense text, while extension-prefixed origins pass. Tokens are built here with the
 * right shape but signed by a fresh key, so they fail at the key-id or signature check. Cached
 * tokens live one file per origin under HOME; one test seeds that folder before the host starts
 * and watches which files it deletes.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Common;

namespace Security.Tests;

public class LicenseGateTests
{
    private const string Web = "https://shop.example";
    private const string NoLicense = "No active license installed.";
    private static string Gated => StringResources.GetString116();

    /// <summary>
    /// Base64url without padding, e.g. bytes FB FF give "+/8=" and so "-_8".
    /// </summary>
    private static string B64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>A well-formed token for Web, signed by a key made here (not the licence key).</summary>
    private static string Token(string? keyId)
    {
        var payload = B64Url(JsonSerializer.SerializeToUtf8Bytes(new
        {
            customerId = "c1", customerName = "Shop", allowedOrigins = new[] { Web }, features = new[] { "sign" },
            expiresAt = DateTime.UtcNow.AddYears(1), issuedAt = DateTime.UtcNow, keyId,
        }));
        using var rsa = RSA.Create(2048);
        // PSS over the UTF-8 of the encoded payload text, not over the raw JSON; the token is
        // payload.signature.
        var sig = rsa.SignData(Encoding.UTF8.GetBytes(payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        return payload + "." + B64Url(sig);
    }

    private static string CacheDir(string home) => Path.Combine(home, ".local", "share", "Security", "licenses");

    /// <summary>
    /// The file name is the uppercase hex SHA-256 of the origin's UTF-8 bytes, 64 characters, plus
    /// .token.
    /// </summary>
    private static string CachePath(string home, string origin) =>
        Path.Combine(CacheDir(home), Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(origin))) + ".token");

    [Fact]
    public void Web_origins_are_refused_without_a_licence_except_exempt_actions_and_extension_origins_pass()
    {
        using var host = new HostProcess();
        Assert.Equal(NoLicense, host.Fail(Gated, origin: Web));
        // An unknown action gets the licence text, not an unknown-action failure, so the gate
        // answers before dispatch.
        Assert.Equal(NoLicense, host.Fail("no-such-action", origin: Web));
        Assert.True(host.Ok(StringResources.GetString112(), origin: Web).GetProperty("alive").GetBoolean());
        Assert.True(host.Ok(StringResources.GetString114(), origin: Web).GetProperty("success").GetBoolean());

        // Each prefix passes with an arbitrary id after it.
        foreach (var prefix in new[] { StringResources.GetString34(), StringResources.GetString35(), StringResources.GetString36() })
            Assert.True(host.Ok(Gated, origin: prefix + "abcdefgh/").GetProperty("success").GetBoolean());
        // Letting extension origins through must not open the gate for the web origin.
        Assert.Equal(NoLicense, host.Fail(Gated, origin: Web));
    }

    [Fact]
    public void Init_with_a_missing_malformed_or_foreign_token_fails_and_leaves_the_gate_shut()
    {
        using var host = new HostProcess();
        // Each params object is paired with the exact error text; k1 gets past the key-id lookup
        // and fails only on the foreign signature, while null and k9 are unknown ids.
        var cases = new (object? Params, string Error)[]
        {
            (null, StringResources.GetString38()),
            (new { licenseToken = " " }, StringResources.GetString38()),
            (new { licenseToken = "no-dot" }, "Неверный формат лицензии"),
            (new { licenseToken = "%%%.%%%" }, "Неверный формат лицензии"),
            (new { licenseToken = B64Url("not json"u8.ToArray()) + ".AAAA" }, "Ошибка разбора лицензии"),
            (new { licenseToken = Token(null) }, "Неизвестный ключ лицензии: "),
            (new { licenseToken = Token("k9") }, "Неизвестный ключ лицензии: k9"),
            (new { licenseToken = Token("k1") }, "Подпись лицензии недействительна"),
        };
        foreach (var (p, error) in cases)
        {
            Assert.Equal(error, host.Fail(StringResources.GetString113(), p, Web));
            Assert.Equal(NoLicense, host.Fail(Gated, origin: Web));
        }
        // No failed token was written to the cache.
        Assert.False(Directory.Exists(CacheDir(host.Home)));
    }

    [Fact]
    public void A_cached_token_that_fails_is_removed_on_use_and_clearLicense_removes_the_origins_cache()
    {
        var home = Directory.CreateTempSubdirectory("host-home").FullName;
        string other = "https://other.example", third = "https://third.example";
        Directory.CreateDirectory(CacheDir(home));
        // Web and third hold well-formed tokens with foreign signatures; other holds malformed
        // text.
        File.WriteAllText(CachePath(home, Web), Token("k1"));
        File.WriteAllText(CachePath(home, other), "%%%.%%%");
        File.WriteAllText(CachePath(home, third), Token("k1"));

        using var host = new HostProcess(home: home);
        // Using Web's token fails and deletes only its file; third's stays until third is used.
        Assert.Equal(NoLicense, host.Fail(Gated, origin: Web));
        Assert.False(File.Exists(CachePath(home, Web)));
        Assert.True(File.Exists(CachePath(home, third)));
        Assert.Equal(NoLicense, host.Fail(Gated, origin: other));
        Assert.False(File.Exists(CachePath(home, other)));

        // This exempt action succeeds for third and deletes its cached token, leaving the gate
        // shut.
        Assert.True(host.Ok(StringResources.GetString114(), origin: third).GetProperty("success").GetBoolean());
        Assert.False(File.Exists(CachePath(home, third)));
        Assert.Equal(NoLicense, host.Fail(Gated, origin: third));
    }
}
