/*
 * Supplies the PEM public key for a license key id; null means no such key.
 */
namespace Solvodor.Crypto.Core.Licensing;

public interface ILicenseKeyProvider
{
    Task<string?> GetPublicKeyPemAsync(string keyId, CancellationToken ct = default);
}
