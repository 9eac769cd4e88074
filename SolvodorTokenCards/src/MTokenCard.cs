/*
 * Reads certificates from the card's mscp application and signs or decrypts with RSA keys on the
 * card, sending every command as an APDU through the injected transport. ListCertificates walks
 * the cmapfile slots and loads each slot's kxc and ksc certificate files through ReadWholeFile and
 * ReadCardFile. Sign and Decrypt first call Login, which selects the application, fetches a
 * challenge and sends VERIFY with a 3DES proof of the PIN. They then send SignCmd through SignRaw
 * and cut the header and status word off the reply. The class keeps no session state beyond the
 * transport and logger, so each signing or decryption call repeats the selection and the PIN
 * check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Solvodor.Token.Cards
{
/// <summary>
/// mToken CryptoID: сертификаты из cmapfile + SignCmd(PKCS#1).
/// Каталог на карте: /3F00/2000/mscp.
/// Приватные ключи для подписи — 0x4500+N, для расшифровки — 0x4200+N (ksc/kxc),
/// вход по PIN пользователя № 2.
/// </summary>
public sealed class MTokenCard
{
    /// <summary>
    /// Every APDU goes through this transport; a null reply is treated as a transport failure and
    /// carries its error text.
    /// </summary>
    readonly IApduTransport _card;
    /// <summary>
    /// Optional sink, used only to report certificate files that fail to parse.
    /// </summary>
    readonly Action<string>? _log;

    public MTokenCard(IApduTransport transport, Action<string>? log = null) { _card = transport; _log = log; }

    // ---------- сертификаты ----------

    const byte ClaProprietary = 0x80;     // READ FILE и SignCmd передаются с CLA=0x80
    const byte InsReadFile = 0x44;        // READ FILE
    const byte P1ReadFile = 0x40;
    /// <summary>
    /// PinBlockLen is used as the Le of GET CHALLENGE, the Lc of VERIFY and the size of the
    /// encrypted proof; UserPinNumber goes into P2 of VERIFY.
    /// </summary>
    const byte InsSignCmd = 0x89,
               PinBlockLen = 16,
               UserPinNumber = 2;         // номер PIN пользователя
    const uint MechanismRawRsa = 3;       // SignCmd без набивки, как CKM_RSA_X_509 в PKCS#11

    /// <summary>Объектный ID приватного ключа на карте: kxc (обмен, расшифровка) = 0x4200+N, ksc
    /// (подпись) = 0x4500+N, где N — индекс контейнера.</summary>
    public static ushort KeyIdKeyExchange(int container) => (ushort)(0x4200 + container);
    /// <summary>
    /// Example: container 3 gives 0x4203 for exchange and 0x4503 for signature.
    /// </summary>
    public static ushort KeyIdSignature(int container) => (ushort)(0x4500 + container);

    /// <summary>Читает cmapfile: ярлык ключевого контейнера → KeyId.</summary>
    public IReadOnlyList<CardCertificate> ListCertificates()
    {
        var result = new List<CardCertificate>();
        // Up to 8 * 86 = 688 bytes, i.e. eight 86-byte slots; if the read fails or returns
        // nothing, an empty list is returned instead of an exception.
        var cmap = ReadWholeFile("cmapfile", SelectMscp, 8 * 86, out _);
        if (cmap == null) return result;

        // Only whole 86-byte slots are parsed and a trailing partial slot is ignored; the slot
        // index also serves as the container number N in key IDs and file names.
        for (var slot = 0; slot * 86 + 86 <= cmap.Length; slot++)
        {
            // The first 80 bytes of a slot are the label as UTF-16LE (40 characters) with zero
            // padding trimmed; the other 6 bytes of the slot are not read here, and an all-zero
            // label marks an unused slot.
            var label = Encoding.Unicode.GetString(cmap, slot * 86, 80).TrimEnd('\0');
            if (label.Length == 0) continue;

            foreach (var (prefix, keyId) in new[]
                {
                    ("kxc", KeyIdKeyExchange(slot)),
                    ("ksc", KeyIdSignature(slot)),
                })
            {
                // File names are prefix plus two-digit slot, e.g. slot 3 gives "kxc03" and
                // "ksc03", read up to 16 * 128 = 2048 bytes; a missing file or one under 16 bytes
                // is skipped, so a slot yields zero, one or two entries.
                var der = ReadWholeFile(prefix + slot.ToString("D2"), SelectMscp, 16 * 128, out _);
                if (der == null || der.Length < 16) continue;
                // A file that fails to parse is logged and skipped, so the other certificates are
                // still returned.
                try
                {
                    // Files are read in 128-byte chunks, so bytes past the certificate's own DER
                    // length are cut off before parsing and storing.
                    var clean = TrimDer(der);
                    var cert = X509CertificateLoader.LoadCertificate(clean);
                    result.Add(new CardCertificate
                    {
                        Thumbprint = cert.Thumbprint ?? "",
                        Cert = cert,
                        Der = clean,
                        ContainerLabel = label,
                        KeyId = keyId,
                    });
                }
                catch (Exception ex) { _log?.Invoke($"parse {prefix}{slot:D2}: {ex.Message}"); }
            }
        }
        return result;
    }

    // ---------- подпись ----------

    public byte[] Sign(byte[] hash, string algo, string pin, int keyId)
    {
        // Login throws on any failure, so SignCmd is only sent after a successful VERIFY in the
        // same call.
        Login(pin);

        var digestInfo = BuildDigestInfo(hash, algo);
        var response = SignRaw((ushort)keyId, mechanism: 0, digestInfo, out var error);
        if (response == null)
            throw new InvalidOperationException($"Токен не ответил на подпись: {error}");
        if (!IsOk(response))
            throw new InvalidOperationException($"Подпись отклонена картой ({Sw(response)})");
        // The returned signature is the reply without its 4-byte header and status word.
        return StripHeader(response);
    }

    // ---------- расшифровка ----------

    public byte[] Decrypt(byte[] cipher, string padding, string pin, int keyId)
    {
        Login(pin);

        // Без набивки (NoPadding): карта выполняет чистый RSA-private над блоком,
        // дальше снимаем набивку сами (OAEP/PKCS#1 v1.5).
        var response = SignRaw((ushort)keyId, MechanismRawRsa, cipher, out var error);
        if (response == null)
            throw new InvalidOperationException($"Токен не ответил на расшифрование: {error}");
        if (!IsOk(response))
            throw new InvalidOperationException($"Расшифрование отклонено картой ({Sw(response)})");

        var clear = StripHeader(response);
        // The ciphertext length is passed as the modulus size, so OAEP left-pads the decrypted
        // block back to that length before checking its leading zero.
        return RsaPadding.Strip(clear, padding, cipher.Length);
    }

    /// <summary>Отрезает от ответа карты SW (2 байта) и 4-байтовый заголовок. Общий для
    /// подписи и расшифрования.</summary>
    static byte[] StripHeader(byte[] response)
    {
        var payload = response[..^2];                                          // без SW
        // Example: a 262-byte reply (4 header + 256 data + 2 SW) yields 256 bytes; if 4 or fewer
        // bytes precede the SW, they are returned unchanged.
        return payload.Length <= 4 ? payload : payload[4..];                   // без 4-байтового заголовка
    }

    // ---------- APDU ----------

    void Login(string pin)
    {
        // These checks run before any APDU, so an empty, overlong or non-encodable PIN fails
        // without contacting the card.
        if (string.IsNullOrEmpty(pin)) throw new InvalidOperationException("Не указан PIN токена");

        // Throws for characters outside ASCII and Cyrillic; these bytes serve only the length
        // check, and PinProof encodes the PIN again.
        var bytes = TokenPin.Bytes(pin);
        if (bytes.Length > PinBlockLen)
            throw new InvalidOperationException($"PIN не помещается в {PinBlockLen} байт");

        // Login does its own selection, so callers need none beforehand.
        if (!SelectMscp())
            throw new InvalidOperationException("Не удалось выбрать приложение на карте");

        // Challenge-response: GET CHALLENGE (00 84 00 00),
        // затем PIN-блок = 3DES-CBC (нулевой IV) с ключом из первых 24 байт SHA-256(PIN)
        // над challenge, дополненным нулями до 16 байт.
        var challenge = GetChallenge(out var error)
            ?? throw new InvalidOperationException($"Токен не выдал challenge: {error}");

        // The proof encrypts this challenge, so GET CHALLENGE and VERIFY are sent back to back.
        var pinBlock = PinProof(pin, challenge);
        var command = new byte[5 + pinBlock.Length];
        // VERIFY: CLA 00, INS 20, P1 00, P2 = PIN number 2, Lc 16, then the 16-byte proof.
        command[0] = 0x00; command[1] = 0x20; command[2] = 0x00; command[3] = UserPinNumber;
        command[4] = PinBlockLen;
        pinBlock.CopyTo(command, 5);
        var r = _card.Transmit(command, out var verifyError);
        // Both buffers are wiped before the reply is checked, so they are cleared on success and
        // on every error path.
        Array.Clear(command);
        Array.Clear(pinBlock);
        if (r == null) throw new InvalidOperationException($"Токен не ответил на проверку PIN: {verifyError}");
        // PinError turns the status word into a message, including the remaining try count.
        if (!IsOk(r)) throw new InvalidOperationException(PinError(r));
    }

    /// <summary>3DES-CBC_K(challenge || 0000) с нулевым IV и ключом K = первые 24 байта SHA-256(PIN) —
    /// это «пруф» PIN-кода.</summary>
    static byte[] PinProof(string pin, byte[] challenge)
    {
        var pinBytes = TokenPin.Bytes(pin);
        var hash = SHA256.HashData(pinBytes);
        Array.Clear(pinBytes);
        var tripleKey = new byte[24];
        // Only 24 of the 32 hash bytes are used, which is the key length 3DES takes.
        Array.Copy(hash, tripleKey, 24);
        Array.Clear(hash);
        var block = new byte[PinBlockLen];
        // A shorter challenge is zero-filled and bytes beyond 16 are dropped; e.g. an 8-byte
        // challenge is followed by 8 zero bytes.
        Array.Copy(challenge, block, Math.Min(challenge.Length, PinBlockLen));
        try
        {
            using var des = TripleDES.Create();
            des.Key = tripleKey;
            des.Mode = CipherMode.CBC;
            // No padding is needed because 16 bytes are exactly two 8-byte 3DES blocks, so the
            // output is also 16 bytes.
            des.Padding = PaddingMode.None;
            des.IV = new byte[8];
            using var enc = des.CreateEncryptor();
            return enc.TransformFinalBlock(block, 0, PinBlockLen);
        }
        finally { Array.Clear(tripleKey); Array.Clear(block); }
    }

    /// <summary>GET CHALLENGE (00 84 00 00): запрос случайных байт для проверки PIN.</summary>
    byte[]? GetChallenge(out string? error)
    {
        // The challenge is returned without SW only when the status is 9000 and at least one data
        // byte came back.
        var r = _card.Transmit(new byte[] { 0x00, 0x84, 0x00, 0x00, PinBlockLen }, out error);
        if (r != null && IsOk(r) && r.Length > 2) return r[..^2];
        // A transport error text is kept; the fallback is only used when the card answered without
        // usable data.
        if (string.IsNullOrEmpty(error)) error = "карта не выдала challenge";
        return null;
    }

    /// <summary>SignCmd — ответ = 4-байтовый заголовок + данные + SW.</summary>
    byte[]? SignRaw(ushort keyId, uint mechanism, byte[] block, out string? error)
    {
        // data = keyId(2) + mechanism(4) + block
        var data = new byte[6 + block.Length];
        // Both fields are big-endian; e.g. key 0x4503 with mechanism 3 gives 45 03 00 00 00 03
        // before the block.
        data[0] = (byte)(keyId >> 8);
        data[1] = (byte)keyId;
        data[2] = (byte)(mechanism >> 24);
        data[3] = (byte)(mechanism >> 16);
        data[4] = (byte)(mechanism >> 8);
        data[5] = (byte)mechanism;
        block.CopyTo(data, 6);

        byte[] apdu;
        // Short form: CLA INS P1=1 P2=0 Lc data, plus a final Le byte left at zero. Example: a
        // 51-byte SHA-256 DigestInfo makes 57 data bytes, which fit here.
        if (data.Length < 256)
        {
            apdu = new byte[5 + data.Length + 1];
            apdu[0] = ClaProprietary; apdu[1] = InsSignCmd; apdu[2] = 1; apdu[3] = 0;
            apdu[4] = (byte)data.Length;
            data.CopyTo(apdu, 5);
        }
        else
        {
            // Extended form: a zero byte, two-byte Lc, data and two zero Le bytes; e.g. a 256-byte
            // ciphertext gives 262 data bytes and Lc 01 06.
            apdu = new byte[7 + data.Length + 2];
            apdu[0] = ClaProprietary; apdu[1] = InsSignCmd; apdu[2] = 1; apdu[3] = 0;
            apdu[4] = 0;
            apdu[5] = (byte)(data.Length >> 8);
            apdu[6] = (byte)data.Length;
            data.CopyTo(apdu, 7);
        }
        return _card.Transmit(apdu, out error);
    }

    // ---------- DigestInfo ----------

    static byte[] BuildDigestInfo(byte[] hash, string algo)
    {
        var prefix = (algo ?? "").ToUpperInvariant() switch
        {
            "SHA-256" or "SHA256" => new byte[] { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 },
            "SHA-384" or "SHA384" => new byte[] { 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 },
            "SHA-512" or "SHA512" => new byte[] { 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 },
            "SHA-1" or "SHA1" => new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 },
            _ => throw new NotSupportedException($"Алгоритм хэша не поддерживается: {algo}")
        };
        var result = new byte[prefix.Length + hash.Length];
        var o = 0;
        prefix.CopyTo(result, o); o += prefix.Length;
        hash.CopyTo(result, o);
        return result;
    }

    // ---------- файлы ----------

    /// <summary>READ FILE (INS 0x44): чтение файла по имени и смещению.</summary>
    byte[]? ReadCardFile(string name, ushort offset, byte length, out string? error)
    {
        // The data field is a big-endian offset, a one-byte name length and the ASCII name.
        var nameBytes = Encoding.ASCII.GetBytes(name);
        var data = new byte[3 + nameBytes.Length];
        data[0] = (byte)(offset >> 8);
        data[1] = (byte)offset;
        data[2] = (byte)nameBytes.Length;
        nameBytes.CopyTo(data, 3);

        var apdu = new byte[5 + data.Length + 1];
        apdu[0] = ClaProprietary; apdu[1] = InsReadFile; apdu[2] = P1ReadFile; apdu[3] = 0x00;
        apdu[4] = (byte)data.Length;
        data.CopyTo(apdu, 5);
        // Le asks for the chunk size.
        apdu[^1] = length;
        return _card.Transmit(apdu, out error);
    }

    byte[]? ReadWholeFile(string name, Func<bool> selectDir, int max, out string? error)
    {
        var acc = new List<byte>();
        error = "";
        // Example: max 688 gives offsets 0, 128 … 640, at most six reads; the directory is
        // selected again before each chunk.
        for (ushort offset = 0; offset < max; offset += 128)
        {
            if (!selectDir()) { error = "не удалось выбрать каталог"; break; }
            var r = ReadCardFile(name, offset, 128, out error);
            // A failure on the first chunk means the file is absent (null); a later failure keeps
            // what was read so far.
            if (r == null || !IsOk(r)) { if (acc.Count == 0) return null; break; }
            var data = r[..^2];
            if (data.Length == 0) break;
            acc.AddRange(data);
            // A chunk shorter than 128 bytes marks the end of the file.
            if (data.Length < 128) break;
        }
        return acc.Count > 0 ? acc.ToArray() : null;
    }

    bool SelectMscp()
    {
        // Files 3F00 and 2000 are selected by identifier, then the application by name with P1 04.
        if (!SelectPath(0x3F00, 0x2000))
            return false;
        var name = Encoding.ASCII.GetBytes("mscp");
        var command = new List<byte> { 0x00, 0xA4, 0x04, 0x00, (byte)name.Length };
        command.AddRange(name);
        var r = _card.Transmit(command.ToArray(), out _);
        return r != null && IsOk(r);
    }

    bool SelectPath(params ushort[] path)
    {
        foreach (var id in path)
        {
            // P1 00 selects by the big-endian two-byte identifier; the walk stops at the first
            // failing step.
            var r = _card.Transmit(new byte[] { 0x00, 0xA4, 0x00, 0x00, 0x02, (byte)(id >> 8), (byte)id }, out _);
            if (r == null || !IsOk(r)) return false;
        }
        return true;
    }

    /// <summary>
    /// Only 9000 counts as success; any other status, or a reply under 2 bytes, is a failure.
    /// </summary>
    static bool IsOk(byte[] r) => r.Length >= 2 && r[^2] == 0x90 && r[^1] == 0x00;

    /// <summary>Обрезает DER по длине заголовка SEQUENCE.</summary>
    static byte[] TrimDer(byte[] d)
    {
        // Data that is too short or is not a SEQUENCE is returned unchanged.
        if (d.Length < 4 || d[0] != 0x30) return d;
        int len, off;
        if ((d[1] & 0x80) == 0) { len = d[1]; off = 2; }
        else
        {
            var n = d[1] & 0x7f;
            if (n < 1 || n > 3 || d.Length < 2 + n) return d;
            len = 0;
            // In long form the low 7 bits give the count of length bytes (1–3 accepted). Example:
            // 30 82 04 A1 gives n = 2, len = 0x04A1 = 1185, off = 4, so 1189 bytes are kept.
            for (var i = 0; i < n; i++) len = (len << 8) | d[2 + i];
            off = 2 + n;
        }
        // If the declared length runs past the data, the data is returned untrimmed.
        if (off + len > d.Length) return d;
        return d[..(off + len)];
    }

    /// <summary>Ошибка VERIFY PIN — из SW.</summary>
    static string PinError(byte[] r)
    {
        var sw = (r[^2] << 8) | r[^1];
        // For 63Cx the low nibble is the remaining tries, e.g. 63C2 reports 2.
        if ((sw & 0xfff0) == 0x63c0)
            return $"Неверный PIN — осталось попыток: {sw & 0x0f}";
        return (sw & 0xffff) switch
        {
            0x6983 => "PIN заблокирован — токен нужно разблокировать",
            0x6982 => "Не удалось войти на токен",
            0x6985 => "Токен отклонил вход по PIN (SW=6985). Счётчик попыток НЕ израсходован.",
            0x6A82 => "Токен не нашёл PIN с этим номером (SW=6A82). Счётчик попыток НЕ израсходован.",
            _ => $"Ошибка проверки PIN (SW={sw:X4})"
        };
    }

    /// <summary>
    /// Turns a few status words into text for the sign and decrypt errors; others are shown as hex.
    /// </summary>
    static string Sw(byte[] r)
    {
        if (r.Length < 2) return "нет SW";
        var sw = (r[^2] << 8) | r[^1];
        return sw switch
        {
            0x9000 => "OK",
            0x6A82 => "объект не найден",
            0x6D00 => "команда не поддерживается",
            0x6982 => "нужна аутентификация (PIN)",
            _ => $"SW={sw:X4}"
        };
    }
}
}
