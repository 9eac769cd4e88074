using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Solvodor.Crypto.Core.Crypto;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bootstrap;

/// <summary>
/// Encrypts payloads for certificates and decrypts them with card private keys, using cached or
/// supplied PINs. Also provides AES-GCM helpers for payload encryption.
/// Errors propagate as exceptions.
/// </summary>
public sealed class CryptoService
{
    private readonly CertificateService _certificates;
    private readonly CardCertificateLocator _locator;

    public CryptoService()
    {
        _certificates = new CertificateService(NullLogger<CertificateService>.Instance);
        _locator = new CardCertificateLocator(NullLogger<CardCertificateLocator>.Instance);
    }

    public byte[] EncryptForThumbprint(byte[] plain, string thumbprint) =>
        Encryptor.Encrypt(plain, _certificates.FindCertificate(thumbprint));

    public byte[] EncryptForCertificate(byte[] plain, X509Certificate2 cert) =>
        Encryptor.Encrypt(plain, cert);

    /// <summary>
    /// Decrypts a payload with the recipient's card private key.
    /// </summary>
    public byte[] DecryptWithCard(byte[] cipher, string thumbprint, string? pin = null, string? deviceId = null)
    {
        // An empty PIN counts as absent, so the cached PIN for this thumbprint and device is used
        // instead.
        var effectivePin = string.IsNullOrEmpty(pin) ? ThumbprintCache.Retrieve(thumbprint, deviceId) : pin;
        // Only a PIN the caller supplied is written back to the cache, so a cached value is never
        // re-stored under itself.
        if (!string.IsNullOrEmpty(pin))
        {
            ThumbprintCache.Store(thumbprint, pin, deviceId);
        }

        // A known device is opened directly, and a missing certificate there fails instead of
        // falling back to other lookups.
        if (deviceId is not null)
        {
            using var bound = _locator.OpenRsaKey(thumbprint, effectivePin, deviceId)
                ?? throw new InvalidOperationException(StringResources.GetString57() + thumbprint);
            if (bound.GetAsymmetricKey() is not RSA boundRsa)
            {
                throw new InvalidOperationException(StringResources.GetString58());
            }

            return Encryptor.Decrypt(cipher, boundRsa);
        }

        // Device unknown to the caller: probe known readers cheaply first.
        try
        {
            // Returns null when no present card holds the certificate, which falls through to the
            // session lookup below.
            using var probe = _locator.OpenRsaKey(thumbprint, effectivePin, null);
            if (probe?.GetAsymmetricKey() is RSA probeRsa)
            {
                return Encryptor.Decrypt(cipher, probeRsa);
            }
        }
        catch (NotSupportedException)
        {
        }

        // Reached when probing found no key or threw NotSupportedException; other exceptions from
        // the probe propagate.
        using var opened = SigningKeyProvider.OpenSigningKey(thumbprint, effectivePin, null);
        if (opened.GetAsymmetricKey() is not RSA rsa)
        {
            throw new InvalidOperationException(StringResources.GetString58());
        }

        return Encryptor.Decrypt(cipher, rsa);
    }

    /// <summary>AES-GCM encrypts a payload. Returns [12 B nonce][16 B tag][ciphertext].</summary>
    public static byte[] EncryptAesGcm(byte[] plain, byte[] key)
    {
        // A fresh 12-byte nonce per call; reusing a nonce with the same key breaks GCM.
        var nonce = RandomNumberGenerator.GetBytes(12);
        var tag = new byte[16];
        var ciphertext = new byte[plain.Length];
        // Tag size 16 must match the tag length that DecryptAesGcm slices out.
        using var aes = new AesGcm(key, 16);
        aes.Encrypt(nonce, plain, ciphertext, tag);
        // Output is 28 bytes longer than the plaintext, e.g. 100 plain bytes give 128.
        return [.. nonce, .. tag, .. ciphertext];
    }

    /// <summary>AES-GCM decrypts a payload produced by <see cref="EncryptAesGcm"/>.</summary>
    public static byte[] DecryptAesGcm(byte[] cipher, byte[] key)
    {
        // Fixed layout: bytes 0-11 nonce, 12-27 tag, the rest ciphertext. Input shorter than 28
        // bytes throws on slicing.
        var nonce = cipher[..12];
        var tag = cipher[12..28];
        var ciphertext = cipher[28..];
        var plain = new byte[ciphertext.Length];
        using var aes = new AesGcm(key, 16);
        // Throws when the tag does not verify, so altered data or a wrong key never yields
        // plaintext.
        aes.Decrypt(nonce, ciphertext, tag, plain);
        return plain;
    }
}
