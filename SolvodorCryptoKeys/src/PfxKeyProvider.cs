/*
 * Keeps imported PKCS#12 certificates in memory, keyed by thumbprint, and exposes them through the
 * signing-key provider contract. Import loads a certificate and replaces any entry with the same
 * thumbprint. List and open both read from the same dictionary, and ToInfo turns each certificate
 * into a description. Delete removes an entry and disposes it, so a key must be imported again
 * before it can be opened.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;

namespace Solvodor.Crypto.Keys;

/// <summary>
/// Провайдер ключей без аппаратной защиты: PKCS#12-файлы в сессионной памяти.
/// </summary>
public sealed class PfxKeyProvider : ISigningKeyProvider, IKeyImport
{
    /// <summary>
    /// Thumbprints are compared case-insensitively, so "AB12" and "ab12" name the same entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, X509Certificate2> _certs
        = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Загрузить PKCS#12 в память провайдера.</summary>
    public SigningCertificateInfo Import(byte[] pfx, string password)
    {
        // EphemeralKeySet keeps the private key in memory only, and the loaded certificate stays
        // in the dictionary until it is replaced or deleted.
        var cert = X509CertificateLoader.LoadPkcs12(
            pfx, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
        // The replaced certificate, if any, is disposed here.
        _certs.AddOrUpdate(cert.Thumbprint, cert, (_, old) => { old.Dispose(); return cert; });

        return ToInfo(cert);
    }

    /// <inheritdoc />
    public Task<SigningCertificateInfo> ImportPfxAsync(byte[] pfx, string password,
        CancellationToken ct = default) => Task.FromResult(Import(pfx, password));

    /// <inheritdoc />
    public Task<IReadOnlyList<SigningCertificateInfo>> ListAsync(CancellationToken ct = default)
    {
        return Task.FromResult<IReadOnlyList<SigningCertificateInfo>>(_certs.Values.Select(ToInfo).ToList());
    }

    /// <inheritdoc />
    public Task<SigningKeyHandle> OpenAsync(string thumbprint, CancellationToken ct = default)
    {
        if (!_certs.TryGetValue(thumbprint, out var cert))
        {
            // This exception type tells CompositeKeyProvider to try the next provider instead of
            // reporting an error.
            throw new KeyNotInProviderException("Сертификат не найден: " + thumbprint);
        }

        // Certificates with non-RSA keys, or with no private key, cannot be opened here.
        var key = cert.GetRSAPrivateKey()
            ?? throw new InvalidOperationException("У сертификата нет RSA-ключа");

        // в дескриптор передаём публичный сертификат без приватной части
        var publicOnly = X509CertificateLoader.LoadCertificate(cert.RawData);

        // The handle owns the fresh public-only copy, so disposing the handle leaves the stored
        // certificate usable.
        return Task.FromResult(new SigningKeyHandle(publicOnly, key));
    }

    /// <inheritdoc />
    public Task DeleteAsync(string thumbprint, CancellationToken ct = default)
    {
        // A missing thumbprint is a silent no-op and raises no exception.
        if (_certs.TryRemove(thumbprint, out var cert))
        {
            cert.Dispose();
        }

        return Task.CompletedTask;
    }

    private static SigningCertificateInfo ToInfo(X509Certificate2 cert)
    {
        var size = 0;
        // Non-RSA keys keep this name, or "Unknown", with KeySize 0, while a 2048-bit RSA key
        // gives "RSA" and 2048.
        var algorithm = cert.PublicKey.Oid.FriendlyName ?? "Unknown";

        using (var rsa = cert.GetRSAPublicKey())
        {
            if (rsa is not null)
            {
                algorithm = "RSA";
                size = rsa.KeySize;
            }
        }

        return new SigningCertificateInfo
        {
            Thumbprint = cert.Thumbprint,
            Subject = cert.Subject,
            Issuer = cert.Issuer,
            NotBefore = cert.NotBefore.ToUniversalTime(),
            NotAfter = cert.NotAfter.ToUniversalTime(),
            KeyAlgorithm = algorithm,
            KeySize = size,
            RawData = cert.RawData
        };
    }
}
