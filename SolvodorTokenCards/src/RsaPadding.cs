/*
 * Removes RSA encryption padding from a block that came back from a raw private-key operation.
 * Strip chooses PKCS#1 v1.5 or OAEP with SHA-256 by scheme name, and the OAEP path rebuilds seed
 * and data block with Mgf1 and Xor. Every malformed block throws InvalidOperationException with
 * the same BadBlock text.
 */
using System;
using System.Security.Cryptography;

namespace Solvodor.Token.Cards;

/// <summary>
/// Снятие набивки после RSA-расшифрования на карте:
/// OAEP-SHA256 (MGF1-SHA256, пустая label) и PKCS#1 v1.5.
/// </summary>
public static class RsaPadding
{
    public const string BadBlock = "Расшифрование не удалось: неверный формат данных";

    public const string Oaep = "OAEP-SHA256";
    public const string Pkcs1 = "PKCS1";

    /// <summary>
    /// Names are compared case-insensitively, and a null or empty scheme selects OAEP.
    /// </summary>
    public static byte[] Strip(byte[] block, string scheme, int modulusBytes) =>
        (scheme ?? "").ToUpperInvariant() switch
        {
            Pkcs1 or "PKCS1V15" => StripPkcs1(block),
            Oaep or "OAEPSHA256" or "" => StripOaepSha256(block, modulusBytes),
            _ => throw new InvalidOperationException("Неизвестная схема набивки: " + scheme),
        };

    /// <summary>PKCS#1 v1.5 (EME-PKCS1-v1_5): 00 02 PS(8+ байт ненулевых) 00 message.</summary>
    public static byte[] StripPkcs1(byte[] block)
    {
        // The block is accepted with or without its leading zero byte.
        var i = block.Length > 0 && block[0] == 0 ? 1 : 0;
        var sep = i + 1 < block.Length ? Array.IndexOf(block, (byte)0, i + 1) : -1;
        // Example: 00 02, eight nonzero bytes, 00, message gives i = 1 and sep = 10; 10 - 2 = 8
        // passes, and the message starts at 11.
        if (i >= block.Length || block[i] != 0x02 || sep < 0 || sep - (i + 1) < 8)
            throw new InvalidOperationException(BadBlock);
        return block[(sep + 1)..];
    }

    public static byte[] StripOaepSha256(byte[] block, int modulusBytes)
    {
        // The modulus must hold a zero byte plus two 32-byte hashes, so at least 66 bytes.
        if (block.Length > modulusBytes || modulusBytes < 2 * 32 + 2)
            throw new InvalidOperationException(BadBlock);
        var em = new byte[modulusBytes];   // EME-OAEP требует ведущий 0x00
        // A block shorter than the modulus is right-aligned, so missing leading zeros are
        // restored; e.g. 255 bytes for a 256-byte modulus land at offset 1.
        Array.Copy(block, 0, em, modulusBytes - block.Length, block.Length);

        const int hLen = 32;                        // SHA-256
        if (em[0] != 0) throw new InvalidOperationException(BadBlock);
        var maskedSeed = em[1..(1 + hLen)];
        var maskedDb = em[(1 + hLen)..];

        var seed = Xor(maskedSeed, Mgf1(maskedDb, hLen));
        var db = Xor(maskedDb, Mgf1(seed, maskedDb.Length));

        // lHash' (пустая label) должен совпасть, затем PS (0x00) и разделитель 0x01.
        var lHash = SHA256.HashData([]);
        if (!CryptographicOperations.FixedTimeEquals(db[..hLen], lHash))
            throw new InvalidOperationException(BadBlock);
        // Zero bytes after lHash are skipped up to the 0x01 separator, and the message follows it.
        var i = hLen;
        while (i < db.Length && db[i] == 0) i++;
        if (i >= db.Length || db[i] != 0x01)
            throw new InvalidOperationException(BadBlock);
        return db[(i + 1)..];
    }

    static byte[] Mgf1(byte[] seed, int length)
    {
        const int hLen = 32;
        var output = new byte[length];
        // The big-endian counter is appended to the seed; each round gives 32 bytes and the last
        // is truncated, e.g. 223 bytes take 7 rounds.
        for (uint counter = 0, written = 0; written < length; counter++)
        {
            var input = new byte[seed.Length + 4];
            seed.CopyTo(input, 0);
            input[^4] = (byte)(counter >> 24);
            input[^3] = (byte)(counter >> 16);
            input[^2] = (byte)(counter >> 8);
            input[^1] = (byte)counter;
            var hash = SHA256.HashData(input);
            var count = Math.Min(hLen, length - (int)written);
            Array.Copy(hash, 0, output, (int)written, count);
            written += (uint)count;
        }
        return output;
    }

    static byte[] Xor(byte[] a, byte[] b)
    {
        var r = new byte[a.Length];
        // The result has the length of a, and both callers pass arrays of equal length.
        for (var i = 0; i < a.Length; i++) r[i] = (byte)(a[i] ^ b[i]);
        return r;
    }
}
