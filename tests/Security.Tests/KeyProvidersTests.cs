/*
 * Builds self-signed PFX blobs in memory and checks CompositeKeyProvider over two PfxKeyProvider
 * instances that share one certificate: listing counts the shared thumbprint once, opening reaches
 * a key only the second holds, and errors from a lookup, a non-RSA key or a failing delete reach
 * the caller.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Solvodor.Crypto.Keys;

namespace Security.Tests;

public class KeyProvidersTests
{
    /// <summary>
    /// RSA keys get PKCS#1 padding; any other key is cast to ECDsa. The password p matches every
    /// Import call.
    /// </summary>
    static byte[] Pfx(AsymmetricAlgorithm key)
    {
        var req = key is RSA rsa
            ? new CertificateRequest("CN=R", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            : new CertificateRequest("CN=E", (ECDsa)key, HashAlgorithmName.SHA256);
        using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        return cert.Export(X509ContentType.Pfx, "p");
    }

    [Fact]
    public async Task CompositeListsOnceOpensThroughSecondAndReportsFailures()
    {
        using var rsa = RSA.Create(2048);
        using var ec = ECDsa.Create();
        PfxKeyProvider first = new(), second = new();
        var shared = Pfx(rsa);
        first.Import(shared, "p");
        var info = second.Import(shared, "p");
        var onlySecond = second.Import(Pfx(RSA.Create(2048)), "p");
        var ecInfo = second.Import(Pfx(ec), "p");
        var composite = new CompositeKeyProvider([first, second]);

        var listed = await composite.ListAsync();
        // Three: the shared RSA certificate once, the second provider's own RSA one and the EC
        // one.
        Assert.Equal(3, listed.Count);
        Assert.Single(listed, c => c.Thumbprint == info.Thumbprint);

        // Only second holds onlySecond, so this passes only if the composite goes on past first.
        using (var h = await composite.OpenAsync(onlySecond.Thumbprint))
            Assert.Equal(onlySecond.Thumbprint, h.Certificate.Thumbprint);

        var e = await Assert.ThrowsAsync<InvalidOperationException>(() => composite.OpenAsync("AB"));
        Assert.Equal("Ключ не найден: AB", e.Message);
        e = await Assert.ThrowsAsync<InvalidOperationException>(() => composite.OpenAsync(ecInfo.Thumbprint));
        Assert.Equal("У сертификата нет RSA-ключа", e.Message);

        // first holds info; the IOException from the other provider's delete must propagate.
        await Assert.ThrowsAsync<IOException>(
            () => new CompositeKeyProvider([first, new FailingDelete()]).DeleteAsync(info.Thumbprint));
    }

    sealed class FailingDelete : ISigningKeyProvider
    {
        public Task<IReadOnlyList<SigningCertificateInfo>> ListAsync(CancellationToken ct = default) => throw new NotImplementedException();
        public Task<SigningKeyHandle> OpenAsync(string thumbprint, CancellationToken ct = default) => throw new NotImplementedException();
        public Task DeleteAsync(string thumbprint, CancellationToken ct = default) => Task.FromException(new IOException("disk"));
    }
}
