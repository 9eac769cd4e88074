/*
 * Checks a token of the form base64url(payload).base64url(signature). It decodes both parts,
 * parses the JSON claims, fetches the PEM key named by their keyId from the injected provider,
 * verifies an RSA-PSS SHA-256 signature, then checks expiry and origin. Claims are returned only
 * after every check passes.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Solvodor.Crypto.Core.Licensing;

/// <summary>
/// Проверяет лицензию. Формат: base64url(payloadJson) + "." + base64url(signature),
/// подпись RSASSA-PSS-SHA256 приватным ключом k1, публичный — встроен в сборку/конфиг.
/// </summary>
public sealed class LicenseValidator(ILicenseKeyProvider keys)
{
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    /// <param name="requestOrigin">Origin запроса (например, "https://app.example")</param>
    public async Task<LicenseClaims> ValidateAsync(string token, string? requestOrigin, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(token))
            throw new LicenseException("Лицензия не предоставлена");

        var dot = token.IndexOf('.');
        // The first dot needs at least one character on each side, so "abc." and ".abc" are
        // rejected.
        if (dot < 1 || dot == token.Length - 1)
            throw new LicenseException("Неверный формат лицензии");

        var payloadPart = token[..dot];
        byte[] sigBytes, payload;
        try { sigBytes = Base64UrlDecode(token[(dot + 1)..]); payload = Base64UrlDecode(payloadPart); }
        catch (FormatException) { throw new LicenseException("Неверный формат лицензии"); }

        LicenseClaims? claims;
        try { claims = JsonSerializer.Deserialize<LicenseClaims>(payload, Json); }
        catch (JsonException) { claims = null; }
        if (claims is null) throw new LicenseException("Ошибка разбора лицензии");

        // Claims are parsed before verification because their keyId selects the key to verify
        // with.
        var pem = await keys.GetPublicKeyPemAsync(claims.KeyId ?? "", ct)
                  ?? throw new LicenseException($"Неизвестный ключ лицензии: {claims.KeyId}");

        using var rsa = RSA.Create();
        rsa.ImportFromPem(pem);
        // The signature covers the base64url text of the payload as it appears in the token, not
        // the decoded JSON bytes.
        var dataBytes = Encoding.UTF8.GetBytes(payloadPart);
        if (!rsa.VerifyData(dataBytes, sigBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss))
            throw new LicenseException("Подпись лицензии недействительна");

        if (DateTime.UtcNow > claims.ExpiresAt)
            throw new LicenseException($"Лицензия истекла {claims.ExpiresAt:dd.MM.yyyy}");

        if (claims.AllowedOrigins.Length == 0)
            throw new LicenseException("Лицензия не содержит разрешённых origins");

        // A literal "null" origin, which browsers send for opaque origins, is rejected like a
        // missing one.
        if (string.IsNullOrEmpty(requestOrigin) || requestOrigin == "null")
            throw new LicenseException("Origin запроса не определён");

        CheckOrigin(claims, requestOrigin);
        return claims;
    }

    private static void CheckOrigin(LicenseClaims claims, string origin)
    {
        foreach (var allowed in claims.AllowedOrigins)
        {
            var a = allowed.TrimEnd('/');
            if (origin.Equals(a, StringComparison.OrdinalIgnoreCase) ||
                origin.StartsWith(a + "/", StringComparison.OrdinalIgnoreCase))
                return;
        }
        throw new LicenseException($"Origin не разрешён лицензией: {origin}");
    }

    private static byte[] Base64UrlDecode(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        // Restores the stripped padding: a 22-character segment gets (4 - 2) % 4 = 2 '=' signs,
        // and a length divisible by 4 gets none.
        var pad = (4 - s.Length % 4) % 4;
        return Convert.FromBase64String(s.PadRight(s.Length + pad, '='));
    }
}
