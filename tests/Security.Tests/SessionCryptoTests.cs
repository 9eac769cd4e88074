/*
 * Checks that SessionCrypto decrypts its own output under the same 32-byte key, and that it
 * rejects a 27-byte blob with a fixed message and a blob with one flipped bit.
 */
using System.Security.Cryptography;
using Solvodor.Crypto.Core.Crypto;

namespace Security.Tests;

public class SessionCryptoTests
{
    [Fact]
    public void RoundTripsAndRefusesShortOrChangedBlobs()
    {
        var key = RandomNumberGenerator.GetBytes(32);
        var blob = SessionCrypto.Encrypt(key, [1, 2, 3]);
        Assert.Equal([1, 2, 3], SessionCrypto.Decrypt(key, blob));

        var e = Assert.Throws<CryptographicException>(() => SessionCrypto.Decrypt(key, new byte[27]));
        Assert.Equal("Слишком короткий зашифрованный блок", e.Message);

        blob[13] ^= 1;
        Assert.ThrowsAny<CryptographicException>(() => SessionCrypto.Decrypt(key, blob));
    }
}
