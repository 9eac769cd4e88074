/*
 * Encrypts and decrypts with a caller-supplied AES-GCM key, packing a random 12-byte nonce, the
 * ciphertext and a 16-byte tag into one blob in that order.
 */
using System;
using System.Security.Cryptography;

namespace Solvodor.Crypto.Core.Crypto;

public static class SessionCrypto
{
    private const int NonceLen = 12;
    private const int TagLen = 16;

    public static byte[] Encrypt(byte[] key, byte[] plaintext)
    {
        var nonce = RandomNumberGenerator.GetBytes(NonceLen);
        var cipher = new byte[plaintext.Length];
        var tag = new byte[TagLen];
        using (var aesGcm = new AesGcm(key, TagLen))
        {
            aesGcm.Encrypt(nonce, plaintext, cipher, tag);
            return [.. nonce, .. cipher, .. tag];
        }
    }

    public static byte[] Decrypt(byte[] key, byte[] blob)
    {
        // A blob of exactly 28 bytes holds an empty ciphertext; anything shorter cannot hold both
        // the nonce and the tag.
        if (blob.Length < NonceLen + TagLen) throw new CryptographicException("Слишком короткий зашифрованный блок");
        var nonce = blob.AsSpan(0, NonceLen);
        // The tag is the last 16 bytes, matching Encrypt's nonce, cipher, tag order.
        var tag = blob.AsSpan(blob.Length - TagLen, TagLen);
        var cipher = blob.AsSpan(NonceLen, blob.Length - NonceLen - TagLen);
        var plain = new byte[cipher.Length];
        using (var aesGcm = new AesGcm(key, TagLen))
        {
            aesGcm.Decrypt(nonce, cipher, tag, plain);
            return plain;
        }
    }
}
