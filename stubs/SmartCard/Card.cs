// Stand-in for a smart card: what the mToken and ePass2003 stand-ins share (RSA keys, PIN counter, APDU layout).
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Stubs.SmartCard;

/// <summary>An RSA-2048 key made on the card, with a self-signed certificate of the given key usage.</summary>
sealed class CardKey
{
    public readonly RSA Rsa = RSA.Create(2048);
    public readonly X509Certificate2 Cert;

    public CardKey(string name, X509KeyUsageFlags usage)
    {
        var req = new CertificateRequest($"CN={name}", Rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
        Cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    /// <summary>
    /// Raw RSA private operation on a modulus-sized block; a shorter block (a DigestInfo) is first
    /// given PKCS#1 type-1 padding. Null when the block does not fit.
    /// </summary>
    public byte[]? Private(byte[] block)
    {
        var p = Rsa.ExportParameters(true);
        var k = p.Modulus!.Length;
        if (block.Length <= k - 11)
        {
            var padded = new byte[k];
            padded[1] = 0x01;
            padded.AsSpan(2, k - 3 - block.Length).Fill(0xFF);
            block.CopyTo(padded, k - block.Length);
            block = padded;
        }
        var n = new BigInteger(p.Modulus, true, true);
        var c = new BigInteger(block, true, true);
        if (block.Length != k || c >= n) return null;
        var m = BigInteger.ModPow(c, new BigInteger(p.D, true, true), n).ToByteArray(true, true);
        var result = new byte[k];
        m.CopyTo(result, k - m.Length);
        return result;
    }
}

abstract class Card
{
    const int MaxTries = 3;
    readonly byte[] _pin;
    int _tries = MaxTries;
    protected bool Verified;

    /// <summary>The card keeps its PIN as single bytes, ASCII or CP1251, as the drivers send it.</summary>
    protected Card(string pin)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        _pin = Encoding.GetEncoding(1251).GetBytes(pin);
    }

    public abstract byte[] Atr { get; }
    public abstract (string Name, CardKey Key)[] Keys { get; }
    public abstract byte[] Process(byte[] apdu);
    /// <summary>Power off/on or reset: all session state is dropped.</summary>
    public virtual void Reset() => Verified = false;

    /// <summary>Compares the host's proof with the one made from the card's PIN; a wrong one counts down.</summary>
    protected int CheckPin(Func<byte[], byte[]> proof, byte[] got)
    {
        Verified = false;
        if (_tries == 0) return 0x6983;
        if (CryptographicOperations.FixedTimeEquals(proof(_pin), got))
        {
            _tries = MaxTries;
            Verified = true;
            return 0x9000;
        }
        return 0x63C0 | --_tries;
    }

    protected int TriesSw => _tries == 0 ? 0x6983 : 0x63C0 | _tries;

    /// <summary>Command data and Le (absent or 00 → 256) of a short or extended APDU; Le of the wrong size throws.</summary>
    protected static (byte[] Data, int Le) Body(byte[] a)
    {
        if (a.Length <= 5) return ([], a.Length == 5 && a[4] != 0 ? a[4] : 256);
        var ext = a[4] == 0;
        int lc = ext ? a[5] << 8 | a[6] : a[4], at = ext ? 7 : 5;
        if (a.Length - at - lc is var rest && rest != 0 && rest != (ext ? 2 : 1)) throw new InvalidDataException("wrong length");
        return (a[at..(at + lc)], a.Length > at + lc && !ext && a[^1] != 0 ? a[^1] : 256);
    }

    protected static byte[] Sw(int sw, byte[]? data = null) => [.. data ?? [], (byte)(sw >> 8), (byte)sw];

    /// <summary>Appends the check byte TCK (XOR of T0 … last byte), needed when T=1 is offered.</summary>
    protected static byte[] WithTck(params byte[] atr)
    {
        byte x = 0;
        for (var i = 1; i < atr.Length; i++) x ^= atr[i];
        return [.. atr, x];
    }
}
