using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bootstrap;

/// <summary>
/// Opens the signing key for a certificate thumbprint from a card reader,
/// the certificate store or a PKCS#11 token.
/// </summary>
public static class SigningKeyProvider
{
    /// <summary>
    /// Shared instances whose loggers discard all output.
    /// </summary>
    private static readonly CertificateService Certificates = new(NullLogger<CertificateService>.Instance);
    private static readonly TokenCertificateStore TokenStore = new(NullLogger<TokenCertificateStore>.Instance);
    private static readonly CardCertificateLocator CardLocator = new(NullLogger<CardCertificateLocator>.Instance);

    /// <summary>
    /// Opens the signing key for <paramref name="thumbprint"/>. A supplied PIN
    /// is cached; without one, the cached PIN is used.
    /// </summary>
    public static KeyMaterialHolder OpenSigningKey(string thumbprint, string pin, string? deviceId = null)
    {
        // An empty PIN falls back to the PIN cached for this thumbprint and device. A non-empty
        // PIN is cached before any attempt, whatever the outcome.
        string effectivePin = string.IsNullOrEmpty(pin) ? ThumbprintCache.Retrieve(thumbprint, deviceId) : pin;
        if (!string.IsNullOrEmpty(pin))
            ThumbprintCache.Store(thumbprint, pin, deviceId);

        // With a device ID, only the card reader is tried.
        if (deviceId != null)
            return CardLocator.OpenRsaKey(thumbprint, effectivePin, deviceId)
                ?? throw new CryptographicException(StringResources.GetString57() + thumbprint);

        // The system store is tried first. A CryptographicException falls through to PKCS#11
        // tokens and then card readers, while other exceptions propagate.
        try
        {
            X509Certificate2 cert = Certificates.FindCertificate(thumbprint);
            (AsymmetricAlgorithm key, bool pinApplied) = HardwareKeyProvider.GetPrivateKey(cert, effectivePin);
            return new KeyMaterialHolder(cert, key, pinApplied, new IDisposable[] { key });
        }
        catch (CryptographicException)
        {
        }

        KeyMaterialHolder? tokenKey = TokenStore.OpenSigningKeyByThumbprint(thumbprint, effectivePin);
        if (tokenKey != null)
            return tokenKey;

        return CardLocator.OpenRsaKey(thumbprint, effectivePin, null)
            ?? throw new CryptographicException(StringResources.GetString109() + thumbprint);
    }
}
