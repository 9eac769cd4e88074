/*
 * Talks to a smart card over an APDU transport and exposes certificate listing, PKCS#1 signing and
 * RSA decryption. Open sets up a secure-messaging channel: it picks AES or TDES, derives session
 * keys, and checks cryptograms in both directions. After that, Send wraps each command with
 * encryption, a MAC and a running counter, and Unwrap strips the card's reply. Connect has to
 * succeed before any other card command, because Send refuses to transmit while the channel is
 * closed. Sign and Decrypt each rescan the certificate and key slots, log in with the PIN, and
 * then run MSE SET followed by PSO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Solvodor.Token.Cards;

/// <summary>
/// The session keys, the cipher choice and the counter live in instance fields, so one instance
/// holds one channel, and commands on it are sequential.
/// </summary>
public sealed class EPass2003Card : ITokenCard
{
    /// <summary>
    /// Every APDU, plain or protected, leaves through this transport's Transmit.
    /// </summary>
    private readonly IApduTransport Card;
    private readonly Action<string>? Log;

    public const byte UserPin = 0x01;
    public const int DefaultSignKey = 0xA020;

    /// <summary>
    /// AES and a zero counter are placeholders until Open reads the card's actual cipher choice and
    /// seeds the counter.
    /// </summary>
    public EPass2003Card(IApduTransport transport, Action<string>? log = null)
    {
        Card   = transport;
        Log    = log;
        _aes   = true;
        _icv   = new byte[16];
    }

    public string Name => "ePass2003 (EnterSafe)";

    /* Карта управляется двойным замком: доступ к приложению даётся только по
     * защищённому каналу (SM, 0C), а личное действие — после проверки PIN.
     * Открыть канал и выбрать приложение — общая часть, поэтому она вынесена
     * сюда, и каждое действие начинается с одного вызова, а не повторяет это.
     * Пока канал не открыт, Send ничего не отправляет. */
    public bool Connect(out string error)
    {
        error = "";
        // An already open channel is reused, so a repeated Connect only re-selects the
        // application.
        if (!IsOpen && !Open())
        {
            error = "не удалось установить защищённый канал";
            return false;
        }
        if (!SelectApp())
        {
            error = "не удалось выбрать приложение на карте";
            return false;
        }
        return true;
    }

    /* Сертификаты лежат по FID 2400 … 2FE0 с шагом 0x20. В записи после
     * заголовка — имя контейнера (UTF-8) и сам сертификат. Ключи заведены
     * по идентификаторам A020 … A1E0 с тем же шагом. */
    private const int CertScanFirst = 0x2400;
    /// <summary>
    /// The range 2400…2FE0 in steps of 0x20 gives 96 certificate slots, and A020…A1E0 gives 15 key
    /// ids.
    /// </summary>
    private const int CertScanLast  = 0x2FE0;
    private const int ObjectStep    = 0x20;
    private const int KeyIdFirst    = 0xA020;
    private const int KeyIdLast     = 0xA1E0;

    /// <summary>
    /// Each call reads all 96 slots and then probes key ids, all through the secure channel, so
    /// Sign and Decrypt each pay for a full scan.
    /// </summary>
    public IReadOnlyList<CardCertificate> ListCertificates()
    {
        var raw = new List<(int Fid, X509Certificate2 Cert, string Label)>();
        for (int fid = CertScanFirst; fid <= CertScanLast; fid += ObjectStep)
        {
            // quiet keeps the parse-failure log silent, since most slots are expected to be empty
            // or unreadable.
            var c = ReadCertificate((ushort)fid, quiet: true);
            if (c != null)
                raw.Add((fid, c.Value.Cert, c.Value.Label));
        }

        /* Идентификатор ключа берётся по порядку: первому сертификату —
         * первый найденный ключ, второму — второй и так далее. */
        var keyIds = DiscoverKeyIds(raw.Count);

        var list = new List<CardCertificate>(raw.Count);
        for (int i = 0; i < raw.Count; i++)
        {
            var (fid, cert, label) = raw[i];
            // When fewer keys are found than certificates, the extra certificates fall back to
            // A020. For example, with 3 certificates and 2 keys found, the third gets A020.
            int keyId = i < keyIds.Count ? keyIds[i] : DefaultSignKey;
            Log?.Invoke($"сертификат {fid:X4} «{label}» → ключ {keyId:X4}");
            list.Add(new CardCertificate
            {
                Thumbprint      = cert.Thumbprint ?? "",
                Cert            = cert,
                Der             = cert.RawData,
                ContainerLabel  = label,
                KeyId           = keyId,
            });
        }
        return list;
    }

    /* Идентификаторы ключей подбираются пробой MSE — той же командой, что и
     * при подписи: карта отвечает на MSE при существующем ключе. */
    private List<int> DiscoverKeyIds(int wanted)
    {
        var ids = new List<int>();
        // Probing stops once Math.Max(wanted, 1) ids are found, so even with no certificates one
        // key is sought. With wanted = 2, the loop ends right after the second hit.
        for (int id = KeyIdFirst; id <= KeyIdLast && ids.Count < Math.Max(wanted, 1); id += ObjectStep)
        {
            int sw = MseProbe(id);
            if (sw == 0x9000 || sw == 0x6982)   // есть, но для входа нужен PIN
                ids.Add(id);
        }
        return ids;
    }

    /* ---- ITokenCard: подпись и расшифрование по принятому здесь контракту -- */

    /* Размер блока PKCS#1 берётся из открытого ключа сертификата, по
     * умолчанию — 256 байт. */
    public byte[] Sign(byte[] hash, string algo, string pin, int keyId)
    {
        int id = keyId == 0 ? DefaultSignKey : keyId;   // 0 — ключ подписи по умолчанию
        // 256 bytes matches a 2048-bit key. A matching certificate with a 3072-bit key changes the
        // size to 384.
        int size = 0x100;
        foreach (var c in ListCertificates())
            if (c.KeyId == id)
            {
                using var rsa = c.Cert.GetRSAPublicKey();
                if (rsa != null) size = rsa.KeySize / 8;
                break;
            }

        // After a failed login, a second command reads the remaining tries. A result of -1 means
        // the card gave no 63Cx status, so the generic message is used.
        if (!Login(pin))
        {
            int left = PinTriesLeft();
            throw new InvalidOperationException(
                left >= 0 ? $"Неверный PIN — осталось попыток: {left}" : "Не удалось войти на токен");
        }
        // The full PKCS#1 block is built here, so the card only applies the raw private-key
        // operation.
        return SignPkcs1(hash, algo, id, size) ?? throw new InvalidOperationException("Токен не вернул подпись");
    }

    public byte[] Decrypt(byte[] cipher, string padding, string pin, int keyId)
    {
        int id = keyId == 0 ? DefaultSignKey : keyId;
        // This runs before Login, so a refused decryption never consumes a PIN try.
        RefuseIfSignatureOnly(id);
        if (!Login(pin))
        {
            int left = PinTriesLeft();
            throw new InvalidOperationException(
                left >= 0 ? $"Неверный PIN — осталось попыток: {left}" : "Не удалось войти на токен");
        }
        // Decryption reuses the signing command path. The card's raw RSA output is unpadded by
        // RsaPadding, with the cipher length as the block size.
        var raw = SignWithKeyFid(cipher, id)
            ?? throw new InvalidOperationException("Токен не вернул результат расшифрования");
        return RsaPadding.Strip(raw, padding, cipher.Length);
    }

    /* Отказ до входа на токен: если сертификат ключа разрешает только
     * подпись, расшифрование не начинается и PIN не тратится. */
    private void RefuseIfSignatureOnly(int keyId)
    {
        foreach (var c in ListCertificates())
        {
            if (c.KeyId != keyId) continue;
            // A certificate without a key-usage extension is not refused. Only the first
            // certificate with the matching KeyId is examined.
            var ku = c.Cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
            if (ku != null && (ku.KeyUsages &
                (X509KeyUsageFlags.KeyAgreement | X509KeyUsageFlags.DataEncipherment
                 | X509KeyUsageFlags.KeyEncipherment)) == 0)
                throw new InvalidOperationException(
                    "Сертификат «" + c.ContainerLabel + "» предназначен только для подписи — "
                    + "расшифрование им запрещено");
            return;
        }
    }

    /* ---- защищённый канал (SM) ------------------------------------------- */

    private bool _aes;                     // AES (блок 16) или TDES (блок 8)
    /// <summary>
    /// A null _skEnc is the "channel closed" state that IsOpen and Send test.
    /// </summary>
    private byte[]? _skEnc;
    private byte[]? _skMac;
    private byte[] _icv;                   // счётчик вызова SM

    public bool IsOpen => _skEnc != null;

    /// <summary>
    /// The cipher block size drives padding, MAC length and the counter width.
    /// </summary>
    private int Block => _aes ? 16 : 8;

    /// <summary>Устанавливает сессионные ключи по начальным (INIT_KEY)
    /// и сверяет их с криптограммой карты.</summary>
    public bool Open()
    {
        // GET DATA 86 — тип ключа сессии: 1 = AES.
        var r = Card.Transmit(new byte[] { 0x00, 0xCA, 0x01, 0x86, 0x00 }, out _);
        // The cipher flag sits at r[2], so fewer than 4 bytes including the status word is treated
        // as failure.
        if (r == null || !IsOk(r) || r.Length < 4) { Log?.Invoke("GET DATA 86 отклонён"); return false; }
        // Any value other than 01 selects TDES.
        _aes = r[2] == 0x01;

        byte[] randA = RandomNumberGenerator.GetBytes(8);
        r = Card.Transmit(new byte[] { 0x80, 0x50, 0x00, 0x00, 0x08 }.Concat(randA).Concat(new byte[] { 0x1C }).ToArray(), out _);
        // At least 30 bytes are needed: 28 bytes of key info plus the status word. Bytes 12..20
        // are the card random and 20..28 are the card cryptogram.
        if (r == null || !IsOk(r) || r.Length < 30) { Log?.Invoke("gen_init_key отклонён"); return false; }

        var keyInfo = r[..^2];
        var randCard = keyInfo[12..20];
        // The derivation data interleaves the two randoms: card[16..20], host[0..4], card[12..16],
        // host[4..8].
        var derivationData = new byte[16];
        keyInfo[16..20].CopyTo(derivationData, 0);
        randA[0..4].CopyTo(derivationData, 4);
        keyInfo[12..16].CopyTo(derivationData, 8);
        randA[4..8].CopyTo(derivationData, 12);

        // Each key is an ECB encryption of the 16 derivation bytes under InitKey. With AES that is
        // one block and yields a 16-byte AES-128 key.
        _skEnc = Ecb(InitKey, derivationData);
        _skMac = Ecb(InitKey, derivationData);

        // Pad16 returns 32 bytes under AES, where [16..24] is the first half of the second block.
        // Under TDES it returns 24 bytes, where [16..24] is the final block.
        var pad1 = Pad16(randA, randCard);
        // Криптограмма карты — байты 16..24 CBC от RandomA|RandomB.
        var cardCryptogram = Cbc(_skEnc, pad1)[16..24];
        // On a mismatch the session key is cleared, so the channel stays closed and Send keeps
        // refusing.
        if (!cardCryptogram.SequenceEqual(keyInfo[20..28]))
        {
            Log?.Invoke("криптограмма карты не совпала — у карты другие ключи");
            _skEnc = null;   // ключ сессии отброшен
            return false;
        }

        // Криптограмма хоста — байты 16..24 CBC от RandomB|RandomA.
        var hostCryptogram = Cbc(_skEnc, Pad16(randCard, randA))[16..24];
        // The MAC block holds the 5-byte command header, then the 8-byte cryptogram, then the 0x80
        // marker; bytes 14 and 15 stay zero.
        var macBlk = new byte[16];
        new byte[] { 0x84, 0x82, 0x03, 0x00, 0x10 }.CopyTo(macBlk, 0);
        hostCryptogram.CopyTo(macBlk, 5);
        macBlk[13] = 0x80;
        var mac = Cbc(_skMac, macBlk);
        // With AES the 16 bytes are one block, and the first 8 bytes form the MAC. With TDES they
        // are two blocks, and the second block is the MAC.
        var hostMac = _aes ? mac[..8] : mac[8..16];

        r = Card.Transmit(new byte[] { 0x84, 0x82, 0x03, 0x00, 0x10 }.Concat(hostCryptogram).Concat(hostMac).ToArray(), out _);
        // A rejection clears the session key, so a later Connect starts the handshake again.
        if (r == null || !IsOk(r)) { Log?.Invoke("verify_init_key отклонён"); _skEnc = null; return false; }

        // The counter starts as the host MAC followed by zeros. Send increments it before each
        // command, so skipping or repeating Send calls changes every MAC that follows.
        _icv = new byte[16];
        hostMac.CopyTo(_icv, 0);
        return true;
    }

    private byte[] Pad16(byte[] a, byte[] b)
    {
        var buf = new byte[16 + Block];          // a и b по 8, дополнение — до блока
        a.CopyTo(buf, 0); b.CopyTo(buf, 8); buf[16] = 0x80;
        return buf;
    }

    /// <summary>Команда внутри канала: шифрование, контрольная сумма, снятие ответа.</summary>
    private (int Sw, byte[] Data) Send(byte cla, byte ins, byte p1, byte p2, byte[]? data = null, int? le = 0)
    {
        if (_skEnc == null) return (0x6985, Array.Empty<byte>());   // не открыт канал
        // The MAC input is one header block (CLA|0C, INS, P1, P2, 0x80, zeros) followed by the
        // protected body.
        int block = Block;
        const int macBufferSize = 4096;
        var macInput = new byte[macBufferSize];

        macInput[0] = (byte)(cla | 0x0C); macInput[1] = ins; macInput[2] = p1; macInput[3] = p2; macInput[4] = 0x80;

        var encField = Array.Empty<byte>();
        if (data != null && data.Length > 0)
        {
            // The data plus its 0x80 marker is rounded up to whole blocks. Under AES, 8 bytes
            // become 16 and 16 bytes become 32.
            var padded = new byte[((data.Length + 1 + block - 1) / block) * block];
            data.CopyTo(padded, 0); padded[data.Length] = 0x80;
            var cipher = Cbc(_skEnc!, padded);
            // valueLen counts the padding-indicator byte 01 that precedes the ciphertext.
            int valueLen = padded.Length + 1;

            // For example, 32 cipher bytes give length 33, which takes the short form. A 256-byte
            // block pads to 272 under AES, giving 273 and the form 82 01 11.
            encField = (valueLen <= 0x7E)
                ? new byte[] { 0x87, (byte)valueLen, 0x01 }.Concat(cipher).ToArray()
                : new byte[] { 0x87, 0x82, (byte)(valueLen >> 8), (byte)valueLen, 0x01 }.Concat(cipher).ToArray();
        }

        // Passing le as null omits the 97 object entirely. Otherwise only the low byte of Le is
        // carried inside the object.
        var leField = le == null ? Array.Empty<byte>() : new byte[] { 0x97, 0x01, (byte)(le.Value & 0xFF) };
        var body = encField.Concat(leField).ToArray();
        body.CopyTo(macInput, block);

        int macLen;
        // With an empty body only the header block is MACed.
        if (body.Length == 0) macLen = block;
        else
        {
            macInput[block + body.Length] = 0x80;
            int paddedLen = body.Length + 1;
            // The MAC length includes the header block. For AES with a 19-byte body, paddedLen is
            // 20, giving 2×16+16 = 48.
            macLen = paddedLen % block == 0 ? paddedLen + block : ((paddedLen / block) + 1) * block + block;
        }

        // Increments the first Block bytes of the counter as a big-endian number with carry, so
        // …00 FF becomes …01 00.
        for (int i = block - 1; i >= 0; i--)
        {
            if (_icv[i] == 0xFF) _icv[i] = 0x00; else { _icv[i]++; break; }
        }

        var mac = Cbc(_skMac!, macInput[..macLen], _icv[..block]);
        // Under AES the first 8 bytes of the last cipher block form the MAC. Under TDES the whole
        // last block does.
        var apduMac = _aes ? mac[(macLen - 16)..(macLen - 8)] : mac[^8..];
        var protectedApdu = body.Concat(new byte[] { 0x8E, 0x08 }).Concat(apduMac).ToArray();

        // A protected body longer than 255 bytes needs three-byte Lc and two-byte Le.
        bool extended = protectedApdu.Length > 255;
        int lcBytes = extended ? 3 : 1;
        // В расширенном формате Le — два байта, как и Lc.
        var apdu = new byte[4 + lcBytes + protectedApdu.Length + (le != null ? (extended ? 2 : 1) : 0)];
        apdu[0] = (byte)(cla | 0x0C); apdu[1] = ins; apdu[2] = p1; apdu[3] = p2;
        if (extended)
        {
            apdu[4] = 0; apdu[5] = (byte)(protectedApdu.Length >> 8); apdu[6] = (byte)protectedApdu.Length;
        }
        else apdu[4] = (byte)protectedApdu.Length;
        protectedApdu.CopyTo(apdu, 4 + lcBytes);
        if (le != null) { apdu[^1] = (byte)(le.Value & 0xFF); if (extended) apdu[^2] = (byte)((le.Value >> 8) & 0xFF); }

        var resp = Card.Transmit(apdu, out _);
        // A null reply from the transport is reported as status 6F00.
        return resp == null ? (0x6F00, Array.Empty<byte>()) : Unwrap(resp);
    }

    /// <summary>Снимает защиту ответа карты: расшифровывает 87, забирает 99.</summary>
    private (int Sw, byte[] Data) Unwrap(byte[] r)
    {
        // This outer status word is replaced later if the reply carries a 99 object.
        int sw = (r[^2] << 8) | r[^1];
        byte[] data = Array.Empty<byte>();
        var body = r[..^2];
        int i = 0;
        // Walks the reply's TLVs, accepting 81 and 82 long-form lengths.
        while (i + 1 < body.Length)
        {
            int tag = body[i]; int len = body[i + 1]; int o = i + 2;
            if (len == 0x81) { len = body[o]; o++; }
            else if (len == 0x82) { len = (body[o] << 8) | body[o + 1]; o += 2; }
            // A truncated object ends parsing, and whatever was decoded so far is kept.
            if (o + len > body.Length) break;
            var val = body[o..(o + len)];
            // The first value byte of an 87 object is the padding indicator, so decryption starts
            // after it.
            if (tag == 0x87 && len > 1)
            {
                var plain = Dec(_skEnc!, val[1..]);
                // Отрезка дополнения — байтов 00 и маркера 0x80 перед ними.
                int end = plain.Length;
                while (end > 0 && plain[end - 1] == 0x00) end--;
                if (end > 0 && plain[end - 1] == 0x80) end--;
                data = plain[..end];
            }
            else if (tag == 0x99 && len == 2) sw = (val[0] << 8) | val[1];
            i = o + len;
        }
        return (sw, data);
    }

    /* ---- команды карты: выбор приложения и PIN --------------------------- */

    public bool SelectApp()
    {
        // The second SELECT runs only if the first one returns 9000.
        return Send(0x00, 0xA4, 0x00, 0x00, new byte[] { 0x3F, 0x00 }).Sw == 0x9000
            && Send(0x00, 0xA4, 0x00, 0x00, new byte[] { 0x20, 0x03 }).Sw == 0x9000;
    }

    public int PinTriesLeft(byte kid = UserPin)
    {
        // A VERIFY with no data only asks for the try count. For example, 63C3 gives 3, and any
        // other status gives -1.
        int sw = Send(0x00, 0x82, 0x01, (byte)(0x80 | kid), null, null).Sw;
        return (sw & 0xFFF0) == 0x63C0 ? sw & 0x0F : -1;
    }

    public bool Login(string pin, byte kid = UserPin)
    {
        var (swChallenge, challenge) = Send(0x00, 0x84, 0x00, 0x00, null, 8);
        if (swChallenge != 0x9000 || challenge.Length < 8) { Log?.Invoke($"GET CHALLENGE {swChallenge:X4}"); return false; }

        var pinBytes = TokenPin.Bytes(pin);
        // The key is SHA-1 of the PIN (20 bytes) followed by the PIN length, in the reverse of
        // BitConverter's byte order. On a little-endian host a 4-byte PIN yields 00 00 00 04.
        var key = new byte[24];
        SHA1.HashData(pinBytes).CopyTo(key, 0);
        BitConverter.GetBytes(pinBytes.Length).Reverse().ToArray().CopyTo(key, 20);
        Array.Clear(pinBytes);
        byte[] mac;
        // A zero IV over one 8-byte block makes this a single TDES encryption of the card
        // challenge.
        using (var des = TripleDES.Create()) { des.Key = key; des.Mode = CipherMode.CBC; des.Padding = PaddingMode.None; des.IV = new byte[8];
            using var e = des.CreateEncryptor(); mac = e.TransformFinalBlock(challenge[..8], 0, 8); }
        Array.Clear(key);

        // Only the encrypted challenge is sent, never the PIN bytes themselves.
        var (swVerify, _) = Send(0x00, 0x82, 0x01, (byte)(0x80 | kid), mac, null);
        if (swVerify != 0x9000) Log?.Invoke($"вход отклонён: {swVerify:X4}");
        return swVerify == 0x9000;
    }

    /* ---- чтение файлов: длина файла — тег 80 02 hi lo в ответе на SELECT -- */

    public byte[]? ReadFile(ushort fid)
    {
        // Выбор по FID; длина файла берётся из ответа карты.
        var (swSel, info) = Send(0x00, 0xA4, 0x00, 0x00, new byte[] { (byte)(fid >> 8), (byte)fid }, 0);
        // The selected file stays current for the READ BINARY calls that follow.
        if (swSel != 0x9000) return null;

        int fileLen = 0;
        int p = IndexOf(info, new byte[] { 0x80, 0x02 });
        if (p >= 0 && p + 3 < info.Length) fileLen = (info[p + 2] << 8) | info[p + 3];
        // A reply without 80 02 hi lo, or a zero length, means there is nothing to read.
        if (fileLen <= 0) return null;

        var data = new List<byte>();
        while (data.Count < fileLen)
        {
            // Reads at most 128 bytes per command. The offset is split into a 7-bit P1 and P2, so
            // offset 300 becomes P1 01, P2 2C.
            int take = Math.Min(128, fileLen - data.Count);
            var (swChunk, chunk) = Send(0x00, 0xB0, (byte)((data.Count >> 8) & 0x7F), (byte)data.Count, null, take);
            if (swChunk != 0x9000 || chunk.Length == 0) break;
            data.AddRange(chunk);
            if (chunk.Length < take) break;             // нет данных дальше
        }
        // A read that stops early still returns the bytes collected so far.
        return data.Count > 0 ? data.ToArray() : null;
    }

    /* ---- сертификат из записи контейнера ---------------------------------- */
    public (X509Certificate2 Cert, string Label)? ReadCertificate(ushort fid = 0x24E0, bool quiet = false)
    {
        var d = ReadFile(fid);
        // Records shorter than 48 bytes cannot hold the header, so they are skipped.
        if (d == null || d.Length < 48) return null;

        /* Запись: длина имени LE4 по смещению 0x22, имя UTF-8 с 0x26, затем
         * длина сертификата LE4 и сам сертификат. */
        // Длина имени идёт LE4: её старшие байты — 00 00, значащий лежит первым.
        int nameLen = BitConverter.ToInt32(d, 0x22);
        // The name plus the 8 bytes after it must fit inside the record. With nameLen 10, the
        // certificate starts at 0x38.
        if (nameLen <= 0 || 0x26 + nameLen + 8 > d.Length) return null;
        string label = Encoding.UTF8.GetString(d, 0x26, nameLen);
        // The certificate length is read 4 bytes past the end of the name.
        int elemLen = BitConverter.ToInt32(d, 0x26 + nameLen + 4);
        int certAt  = 0x26 + nameLen + 8;
        if (elemLen <= 0 || certAt + elemLen > d.Length)            // элемент срезан — идём по тэгу
        {
            // The fallback takes the first 30 82 header. For example, 30 82 04 1A gives 0x041A + 4
            // = 1054 bytes.
            certAt = IndexOf(d, new byte[] { 0x30, 0x82 });
            if (certAt < 0) return null;
            elemLen = (d[certAt + 2] << 8 | d[certAt + 3]) + 4;     // SEQUENCE: заголовок + тело
        }

        // A parse failure yields null instead of throwing, so one bad slot does not stop the scan.
        try { return (X509CertificateLoader.LoadCertificate(d[certAt..(certAt + elemLen)]), label); }
        catch (Exception ex) { if (!quiet) Log?.Invoke("разбор сертификата: " + ex.Message); return null; }
    }

    // Подпись ключом по номеру: идентификатор A020 + 0x20 × номер.
    public byte[]? Sign(byte[] hash, int keyRef = 0) => SignWithKeyFid(hash, KeyIdFirst + ObjectStep * keyRef);

    /* Проба MSE SET: выбор ключа по двухбайтовому идентификатору (84 81 02),
     * код ответа показывает, есть ли такой ключ. */
    public int MseProbe(int fid, byte p2 = 0xB8) =>
        Send(0x00, 0x22, 0x41, p2, new byte[] { 0x80, 0x01, 0x84, 0x81, 0x02, (byte)(fid >> 8), (byte)fid }, null).Sw;

    /// <summary>Выбор ключа короткой ссылкой (1-байтовый идентификатор).</summary>
    public int MseProbeShortRef(byte keyRef, byte p2 = 0xB8) =>
        Send(0x00, 0x22, 0x41, p2, new byte[] { 0x80, 0x01, 0x84, 0x81, 0x01, keyRef }, null).Sw;

    /// <summary>
    /// Unlike SignWithKeyFid, a failed MSE here is not logged.
    /// </summary>
    public byte[]? SignWithKeyRef(byte[] hash, byte keyRef)
    {
        if (MseProbeShortRef(keyRef) != 0x9000) return null;
        var (swSig, sig) = Send(0x00, 0x2A, 0x80, 0x86, hash, 0);
        if (swSig != 0x9000 || sig.Length == 0) { Log?.Invoke($"PSO: {swSig:X4}"); return null; }
        return sig;
    }

    /* Операция ключом по идентификатору: MSE SET (80 01 84 81 02 id), затем PSO. */
    public byte[]? SignWithKeyFid(byte[] hash, int fid)
    {
        // MSE SET selects the key, then PSO (2A 80 86) runs on the data. Both must return 9000.
        var (swMse, _) = Send(0x00, 0x22, 0x41, 0xB8,
            new byte[] { 0x80, 0x01, 0x84, 0x81, 0x02, (byte)(fid >> 8), (byte)fid }, null);
        if (swMse != 0x9000) { Log?.Invoke($"MSE (ключ {fid:X4}): {swMse:X4}"); return null; }
        var (swSig, sig) = Send(0x00, 0x2A, 0x80, 0x86, hash, 0);
        if (swSig != 0x9000 || sig.Length == 0) { Log?.Invoke($"PSO: {swSig:X4}"); return null; }
        return sig;
    }

    public byte[]? SignPkcs1(byte[] hash, string algo, int keyFid = DefaultSignKey, int modulusBytes = 256)
    {
        var block = Pkcs1Block(hash, algo, modulusBytes);
        return SignWithKeyFid(block, keyFid);
    }

    private static byte[] Pkcs1Block(byte[] hash, string algo, int size)
    {
        // Matching ignores case and accepts the name with or without the hyphen. A null algo
        // becomes an empty string and ends in NotSupportedException.
        var prefix = (algo ?? "").ToUpperInvariant() switch
        {
            "SHA-256" or "SHA256" => new byte[] { 0x30,0x31,0x30,0x0d,0x06,0x09,0x60,0x86,0x48,0x01,0x65,0x03,0x04,0x02,0x01,0x05,0x00,0x04,0x20 },
            "SHA-384" or "SHA384" => new byte[] { 0x30,0x41,0x30,0x0d,0x06,0x09,0x60,0x86,0x48,0x01,0x65,0x03,0x04,0x02,0x02,0x05,0x00,0x04,0x30 },
            "SHA-512" or "SHA512" => new byte[] { 0x30,0x51,0x30,0x0d,0x06,0x09,0x60,0x86,0x48,0x01,0x65,0x03,0x04,0x02,0x03,0x05,0x00,0x04,0x40 },
            "SHA-1"   or "SHA1"   => new byte[] { 0x30,0x21,0x30,0x09,0x06,0x05,0x2b,0x0e,0x03,0x02,0x1a,0x05,0x00,0x04,0x14 },
            _ => throw new NotSupportedException("Алгоритм хэша не поддерживается: " + algo),
        };
        var info = prefix.Concat(hash).ToArray();
        // The check reserves 11 bytes for 00 01, at least eight FF bytes and 00. For SHA-256 with
        // size 256, info is 51 bytes and pad is 202.
        if (info.Length + 11 > size) throw new ArgumentException("Хэш не помещается в блок PKCS#1");
        var block = new byte[size];
        block[0] = 0x00; block[1] = 0x01;
        int pad = size - info.Length - 3;
        for (int i = 0; i < pad; i++) block[2 + i] = 0xFF;
        block[2 + pad] = 0x00;
        info.CopyTo(block, 3 + pad);
        return block;
    }

    /* ---- низкоуровневое: код ответа и криптопримитивы --------------------- */

    private static int IndexOf(byte[] hay, byte[] needle)
    {
        // Returns the first match, or -1 when the needle is longer than the haystack or absent.
        for (int i = 0; i + needle.Length <= hay.Length; i++)
        {
            bool hit = true;
            for (int j = 0; j < needle.Length; j++) if (hay[i + j] != needle[j]) { hit = false; break; }
            if (hit) return i;
        }
        return -1;
    }

    /// <summary>
    /// Only the trailing 90 00 is checked, so data bytes before it do not matter.
    /// </summary>
    private static bool IsOk(byte[] r) => r.Length >= 2 && r[^2] == 0x90 && r[^1] == 0x00;

    private byte[] Ecb(byte[] key, byte[] data)
    {
        // ECB is used only to derive the session keys in Open.
        if (_aes) { using var a = Aes.Create(); a.Key = key; a.Mode = CipherMode.ECB; a.Padding = PaddingMode.None; return a.CreateEncryptor().TransformFinalBlock(data, 0, data.Length); }
        using var d = TripleDES.Create(); d.Key = key; d.Mode = CipherMode.ECB; d.Padding = PaddingMode.None; return d.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
    }
    private byte[] Cbc(byte[] key, byte[] data, byte[]? iv = null)
    {
        // Without an explicit IV, CBC starts from zeros; Send passes the counter instead.
        iv ??= new byte[Block];
        if (_aes) { using var a = Aes.Create(); a.Key = key; a.Mode = CipherMode.CBC; a.Padding = PaddingMode.None; a.IV = iv; return a.CreateEncryptor().TransformFinalBlock(data, 0, data.Length); }
        using var d = TripleDES.Create(); d.Key = key; d.Mode = CipherMode.CBC; d.Padding = PaddingMode.None; d.IV = iv; return d.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
    }
    private byte[] Dec(byte[] key, byte[] data)
    {
        // Reply decryption always starts from a zero IV and does not use the counter.
        var iv = new byte[Block];
        if (_aes) { using var a = Aes.Create(); a.Key = key; a.Mode = CipherMode.CBC; a.Padding = PaddingMode.None; a.IV = iv; return a.CreateDecryptor().TransformFinalBlock(data, 0, data.Length); }
        using var d = TripleDES.Create(); d.Key = key; d.Mode = CipherMode.CBC; d.Padding = PaddingMode.None; d.IV = iv; return d.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
    }

    // Начальный ключ INIT_KEY: 01 02 … 10.
    private static readonly byte[] InitKey = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
}
