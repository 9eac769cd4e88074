/*
 * Seals a payload for a certificate holder: a fresh random AES-256-GCM key encrypts the data, and
 * the certificate's RSA public key wraps that key with OAEP-SHA256. Decrypt reverses this with the
 * RSA private key, reading the fields in the same order that Encrypt writes them.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Solvodor.Crypto.Core.Crypto;

public static class Encryptor
{
    /// <summary>
    /// Envelope encryption payload → (AES-256-GCM, ephemeral AES key) + (RSA-OAEP recipient cert public key).
    /// Формат выхода: [keyBytesLen:4][encKey][iv:12][tag:16][ciphertext].
    /// </summary>
    public static byte[] Encrypt(byte[] plaintext, X509Certificate2 recipientCert)
    {
        using var rsa = recipientCert.GetRSAPublicKey()
            ?? throw new InvalidOperationException("У сертификата нет открытого RSA-ключа");

        var aesKey = RandomNumberGenerator.GetBytes(32);
        var iv = RandomNumberGenerator.GetBytes(12);
        var tag = new byte[16];
        var cipher = new byte[plaintext.Length];
        using (var aesGcm = new AesGcm(aesKey, 16))
        {
            aesGcm.Encrypt(iv, plaintext, cipher, tag);
        }

        var encKey = rsa.Encrypt(aesKey, RSAEncryptionPadding.OaepSHA256);

        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        // BinaryWriter writes this as a 4-byte little-endian int, which Decrypt reads first to
        // size the wrapped key.
        bw.Write(encKey.Length);
        bw.Write(encKey);
        bw.Write(iv);
        bw.Write(tag);
        bw.Write(cipher);
        return ms.ToArray();
    }

    public static byte[] Decrypt(byte[] payload, RSA privateKey)
    {
        using var ms = new MemoryStream(payload);
        using var br = new BinaryReader(ms);
        var encKey = br.ReadBytes(br.ReadInt32());
        var iv = br.ReadBytes(12);
        var tag = br.ReadBytes(16);
        // Everything left is ciphertext; with a 256-byte wrapped key, the header is 4+256+12+16 =
        // 288 bytes.
        var cipher = br.ReadBytes((int)(ms.Length - ms.Position));
        var aesKey = privateKey.Decrypt(encKey, RSAEncryptionPadding.OaepSHA256);
        var plain = new byte[cipher.Length];
        using (var aesGcm = new AesGcm(aesKey, 16))
        {
            // A tag mismatch throws here, so altered data yields no plaintext.
            aesGcm.Decrypt(iv, cipher, tag, plain);
        }
        return plain;
    }
}
