// Stand-in for a smart card: mToken CryptoID as MTokenCard (004) drives it.
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Stubs.SmartCard;

/// <summary>
/// /3F00/2000/mscp with cmapfile (one 86-byte container record) and kxc00 (its certificate; key
/// 0x4200); READ FILE (80 44), GET CHALLENGE, VERIFY of PIN 2 by a 3DES proof, SignCmd (80 89, mechanism 0 PKCS#1 or 3 raw).
/// </summary>
sealed class MToken : Card
{
    readonly CardKey _key = new("Stand-in mToken", X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment);
    readonly Dictionary<string, byte[]> _files;
    int _depth;                 // 1 = MF 3F00, 2 = DF 2000, 3 = application mscp
    byte[]? _challenge;

    public MToken(string pin) : base(pin)
    {
        // Record: UTF-16 label padded to 80 bytes, flags (valid|default), reserved, key sizes in bits.
        var cmap = new byte[86];
        Encoding.Unicode.GetBytes("stand-in-mtoken").CopyTo(cmap, 0);
        cmap[80] = 0x03;
        BinaryPrimitives.WriteUInt16LittleEndian(cmap.AsSpan(84), 2048);
        _files = new() { ["cmapfile"] = cmap, ["kxc00"] = _key.Cert.RawData };
    }

    // 15 historical bytes: 00 "jmToken" and seven more.
    public override byte[] Atr { get; } =
        WithTck(0x3B, 0x9F, 0x11, 0x81, 0x31, 0xFE, 0x9F, 0x00, 0x6A, 0x6D, 0x54, 0x6F, 0x6B, 0x65, 0x6E, 0, 0, 0, 0, 0, 0, 0);

    public override (string, CardKey)[] Keys => [("exchange", _key)];

    public override void Reset()
    {
        base.Reset();
        _depth = 0;
        _challenge = null;
    }

    public override byte[] Process(byte[] a)
    {
        var (data, le) = Body(a);
        switch (a[1])
        {
            case 0xA4 when a[2] == 0x00:
                var fid = data.Length == 2 ? data[0] << 8 | data[1] : -1;
                if (fid == 0x3F00) _depth = 1;
                else if (fid == 0x2000 && _depth >= 1) _depth = 2;
                else return Sw(0x6A82);
                return Sw(0x9000);
            case 0xA4 when a[2] == 0x04:
                if (_depth < 2 || Encoding.ASCII.GetString(data) != "mscp") return Sw(0x6A82);
                _depth = 3;
                return Sw(0x9000);
            case 0x44:          // READ FILE: offset(2) name length(1) name; Le bytes from the offset
                if (_depth != 3) return Sw(0x6985);
                if (!_files.TryGetValue(Encoding.ASCII.GetString(data, 3, data[2]), out var file)) return Sw(0x6A82);
                var offset = data[0] << 8 | data[1];
                return offset > file.Length ? Sw(0x6B00) : Sw(0x9000, file[offset..Math.Min(file.Length, offset + le)]);
            case 0x84:
                _challenge = RandomNumberGenerator.GetBytes(le);
                return Sw(0x9000, _challenge);
            case 0x20:
                if (a[3] != 0x02) return Sw(0x6A82);
                if (_depth != 3 || _challenge is not { } challenge) return Sw(0x6985);
                _challenge = null;
                return Sw(CheckPin(pin => Proof(pin, challenge), data));
            case 0x89:          // SignCmd: key id(2) mechanism(4) block; answer: 4-byte header, result
                if (!Verified) return Sw(0x6982);
                if ((data[0] << 8 | data[1]) != 0x4200) return Sw(0x6A88);
                // Mechanism 0 gives a DigestInfo PKCS#1 type-1 padding first; 3 is raw RSA over a whole block.
                var whole = data.Length - 6 == _key.Rsa.KeySize / 8;
                var r = (BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(2)), whole) is (0, false) or (3, true) ? _key.Private(data[6..]) : null;
                return r is null ? Sw(0x6700) : Sw(0x9000, [0x00, 0x00, (byte)(r.Length >> 8), (byte)r.Length, .. r]);
            default:
                return Sw(0x6D00);
        }
    }

    /// <summary>3DES-CBC, zero IV, key = first 24 bytes of SHA-256(PIN), over the challenge padded to 16 bytes.</summary>
    static byte[] Proof(byte[] pin, byte[] challenge)
    {
        using var des = TripleDES.Create();
        des.Key = SHA256.HashData(pin)[..24];
        var block = new byte[16];
        challenge.AsSpan(0, Math.Min(16, challenge.Length)).CopyTo(block);
        return des.EncryptCbc(block, new byte[8], PaddingMode.None);
    }
}
