using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;

namespace Bootstrap;

/// <summary>
/// Acquires an <see cref="RSA"/> or <see cref="ECDsa"/> private key from an
/// <see cref="X509Certificate2"/>, applying a PIN to CNG-backed keys on Windows.
/// </summary>
internal static class HardwareKeyProvider
{
    /// <summary>
    /// Returns the most appropriate asymmetric key for signing the given certificate.
    /// If <paramref name="pin"/> is provided and the key is CNG-backed on Windows, the PIN is
    /// set as a key property before signing.
    /// </summary>
    /// <param name="cert">Certificate with (potentially) an associated private key.</param>
    /// <param name="pin">PIN; ignored when empty or when the key is not CNG-backed.</param>
    /// <returns>
    /// A tuple of the key and whether a PIN was applied to it.
    /// </returns>
    /// <exception cref="CryptographicException">
    /// Thrown when no usable private key could be acquired for this certificate.
    /// </exception>
    internal static (AsymmetricAlgorithm Key, bool PinApplied) GetPrivateKey(
        X509Certificate2 cert, string? pin)
    {
        // Try RSA
        var rsa = cert.GetRSAPrivateKey();
        // RSA is tried before ECDsa, so a certificate is never given an EC key when an RSA key is
        // present.
        if (rsa is not null)
        {
            // The flag returned is true only when a PIN was set on a CNG key. The key is returned
            // either way.
            var pinApplied = ApplyPin(rsa, pin);
            return (rsa, pinApplied);
        }

        // Try ECDsa
        var ecdsa = cert.GetECDsaPrivateKey();
        if (ecdsa is not null)
        {
            var pinApplied = ApplyPin(ecdsa, pin);
            return (ecdsa, pinApplied);
        }

        // This is reached when the certificate has no associated private key, or when the provider
        // cannot open a key of either type.
        throw new CryptographicException(
            "Could not obtain a private key for this certificate. " +
            "Check that the smart card is inserted and the library is installed, " +
            "and that the card middleware supports the requested algorithm (RSA or EC).");
    }

    private static bool ApplyPin(AsymmetricAlgorithm key, string? pin)
    {
        // A null or empty PIN is never applied, and the provider may then prompt or fail on its
        // own.
        if (string.IsNullOrEmpty(pin)) return false;
        if (!OperatingSystem.IsWindows()) return false;
        return SetPinProperty(key, pin);
    }

    /// <summary>
    /// Windows-only: applies the PIN to a CNG-backed asymmetric key as a key property.
    /// Returns false for keys that are not CNG-backed.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static bool SetPinProperty(AsymmetricAlgorithm key, string pin)
    {
        // Only RSACng and ECDsaCng expose a CngKey. Other key types return false and the PIN is
        // not used.
        var cngKey = (key as RSACng)?.Key ?? (key as ECDsaCng)?.Key;
        if (cngKey is null) return false;

        // The PIN is encoded as UTF-16LE bytes, with no terminating null added.
        cngKey.SetProperty(new CngProperty(StringResources.GetString33(),
            System.Text.Encoding.Unicode.GetBytes(pin), CngPropertyOptions.None));
        return true;
    }
}
