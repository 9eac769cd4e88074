// Example: PFX keys behind PfxKeyProvider / CompositeKeyProvider, and SessionCrypto.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Solvodor.Crypto.Core.Crypto;
using Solvodor.Crypto.Keys;

static byte[] MakePfx(string cn, string password)
{
    using var rsa = RSA.Create(2048);
    var req = new CertificateRequest("CN=" + cn, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return cert.Export(X509ContentType.Pfx, password);
}

// One provider: import, list, open, sign, verify, delete.
var pfx = new PfxKeyProvider();
var info = pfx.Import(MakePfx("Example Signer", "secret"), "secret");
foreach (var c in await pfx.ListAsync())
    Console.WriteLine($"Listed: {c.Subject} {c.KeyAlgorithm}-{c.KeySize} {c.Thumbprint}");
var hash = SHA256.HashData(Encoding.UTF8.GetBytes("document"));
using (var handle = await pfx.OpenAsync(info.Thumbprint))
{
    var sig = handle.PrivateKey.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    using var pub = handle.Certificate.GetRSAPublicKey()!;
    Console.WriteLine($"Signed {sig.Length} bytes; verified with certificate: {pub.VerifyHash(hash, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)}");
}
await pfx.DeleteAsync(info.Thumbprint);
Console.WriteLine($"Deleted; provider now lists {(await pfx.ListAsync()).Count}");

// Two providers behind a composite.
var first = new PfxKeyProvider();
var second = new PfxKeyProvider();
var shared = MakePfx("Shared", "p");
first.Import(shared, "p");
var sharedInfo = second.Import(shared, "p");
var onlySecond = second.Import(MakePfx("Second only", "p"), "p");
var composite = new CompositeKeyProvider([first, second]);
var listed = await composite.ListAsync();
Console.WriteLine($"Composite lists {listed.Count}: {string.Join(", ", listed.Select(c => c.Subject))}" +
                  $" (shared listed {listed.Count(c => c.Thumbprint == sharedInfo.Thumbprint)} time)");
using (var h = await composite.OpenAsync(onlySecond.Thumbprint))
    Console.WriteLine($"Opened through composite: {h.Certificate.Subject}");
try { await composite.OpenAsync("0000"); }
catch (InvalidOperationException e) { Console.WriteLine($"Unknown thumbprint: {e.Message}"); }

// SessionCrypto under a fresh 32-byte key.
var key = RandomNumberGenerator.GetBytes(32);
var blob = SessionCrypto.Encrypt(key, Encoding.UTF8.GetBytes("hello session"));
Console.WriteLine($"Encrypted to {blob.Length} bytes; decrypted: {Encoding.UTF8.GetString(SessionCrypto.Decrypt(key, blob))}");
