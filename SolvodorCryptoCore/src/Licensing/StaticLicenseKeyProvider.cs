/*
 * Serves key PEMs from a fixed dictionary given at construction; an unknown id yields null, in a
 * task that is already complete.
 */
namespace Solvodor.Crypto.Core.Licensing;

public sealed class StaticLicenseKeyProvider(IReadOnlyDictionary<string, string> keys) : ILicenseKeyProvider
{
    public Task<string?> GetPublicKeyPemAsync(string keyId, CancellationToken ct = default)
        => Task.FromResult(keys.TryGetValue(keyId, out var pem) ? pem : null);
}
