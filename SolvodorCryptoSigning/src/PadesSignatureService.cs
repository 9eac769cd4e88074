/*
 * Signs PDFs with iText and verifies their last signature. SignAsync can first draw a visible
 * stamp through PdfStampService, then appends a detached CMS signature in append mode.
 * ExternalSignature performs the raw signing with the .NET key, and a BouncyCastle TSA client is
 * added for PAdES-T. Verify reads the last signature, checks its integrity and certificate chain,
 * and separately decodes the /Contents bytes with BouncyCastle to extract any timestamp.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using iText.Bouncycastle.X509;
using iText.Commons.Bouncycastle.Cert;
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Canvas;
using iText.Signatures;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.X509;

namespace Solvodor.Crypto.Signing;

public sealed class PadesSignatureService
{
    /// <summary>
    /// All work runs synchronously inside a completed Task, and ct is not consulted. Only "PAdES-T"
    /// (case-insensitive) adds a timestamp.
    /// </summary>
    public Task<byte[]> SignAsync(string format, byte[] pdfData, SigningKey key,
        string? tspUrl, bool addStamp = false, CancellationToken ct = default)
    {
        var cert = key.Certificate;

        if (addStamp)
        {
            // The stamp's own time is taken separately from the signing, so it can differ slightly
            // from the time recorded in the signature.
            var isTspFormat = format.Equals("PAdES-T", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(tspUrl);
            pdfData = PdfStampService.AddStamp(pdfData, cert, DateTime.UtcNow, isTspFormat);
        }
        // The .NET certificate is converted to BouncyCastle through its DER bytes, and the chain
        // holds only the signer's certificate.
        var bcCert = new X509CertificateParser().ReadCertificate(cert.RawData);
        var x509Chain = new IX509Certificate[] { new X509CertificateBC(bcCert) };

        using var reader = new iText.Kernel.Pdf.PdfReader(new MemoryStream(pdfData));
        var output = new MemoryStream();
        var signer = new PdfSigner(reader, output,
            new iText.Kernel.Pdf.StampingProperties().UseAppendMode());

        // Every signature this service creates uses the same field name.
        signer.SetSignerProperties(new SignerProperties().SetFieldName("SOLVODORSignature"));

        ITSAClient? tspClient = null;
        if (format.Equals("PAdES-T", StringComparison.OrdinalIgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(tspUrl))
                throw new InvalidOperationException("Для PAdES-T нужен URL TSP-сервера");
            // BouncyCastle TSP-клиент вызывается синхронно внутри iText — ct не прокидывается
            tspClient = new TSAClientBouncyCastle(tspUrl);
        }

        var extSigner = new ExternalSignature(key.PrivateKey);
        try
        {
            // The arguments are no CRL clients, no OCSP client, the optional TSA client, size 0
            // (iText estimates the reserved space), and the plain CMS subfilter.
            signer.SignDetached(
                new BouncyCastleDigest(),
                extSigner,
                x509Chain,
                null, null, tspClient, 0,
                PdfSigner.CryptoStandard.CMS);
        }
        catch (Exception ex) when (tspClient is not null)
        {
            // This is wrapped only when a TSA client was in use; other failures propagate
            // unchanged.
            throw new InvalidOperationException(
                $"Не удалось получить метку времени с TSP-сервера «{tspUrl}». " +
                $"Проверьте адрес TSP-сервера. ({InnerMost(ex)})", ex);
        }

        return Task.FromResult(output.ToArray());
    }

    /// <summary>
    /// Walks to the deepest inner exception and falls back to its type name when the message is
    /// blank.
    /// </summary>
    private static string InnerMost(Exception ex)
    {
        var e = ex;
        while (e.InnerException is not null) e = e.InnerException;
        return string.IsNullOrWhiteSpace(e.Message) ? e.GetType().Name : e.Message;
    }

    public VerifyResult Verify(byte[] pdfData)
    {
        try
        {
            using var reader = new iText.Kernel.Pdf.PdfReader(new MemoryStream(pdfData));
            using var doc = new iText.Kernel.Pdf.PdfDocument(reader);
            var sigUtil = new SignatureUtil(doc);
            var names = sigUtil.GetSignatureNames();

            if (names.Count == 0)
                return VerifyResult.Invalid("Подписи не найдены");

            // Only the last name in iText's list is checked.
            var lastName = names[^1];
            var pkcs7 = sigUtil.ReadSignatureData(lastName);

            // Both checks must pass. The chain uses the certificates embedded in the signature as
            // an extra store under the default X509Chain policy.
            var valid = pkcs7.VerifySignatureIntegrityAndAuthenticity();
            // Как и для CMS/XAdES, сертификат подписанта должен строиться в цепочку до доверенного корня
            using var chain = new X509Chain();
            foreach (var c in pkcs7.GetCertificates())
                chain.ChainPolicy.ExtraStore.Add(X509CertificateLoader.LoadCertificate(c.GetEncoded()));
            // A missing signing certificate throws here, and the outer catch turns that into an
            // invalid result.
            valid = valid && chain.Build(X509CertificateLoader.LoadCertificate(pkcs7.GetSigningCertificate()!.GetEncoded()));

            // Декодируем CMS/PKCS#7 из содержимого поля /Contents — метка времени лежит
            // в unsignedAttrs каждого SignerInfo блока подписи (согласно ETSI EN 319 142-1).
            TspInfo? tspInfo = null;
            try
            {
                var sigDict = sigUtil.GetSignatureDictionary(lastName);
                var contentPdfStr = sigDict?.GetAsString(iText.Kernel.Pdf.PdfName.Contents);
                if (contentPdfStr is not null)
                {
                    // The decoded /Contents bytes carry zero padding after the DER structure, and
                    // BouncyCastle needs exactly the structure.
                    var cmsBytes = TrimDerPadding(contentPdfStr.GetValueBytes());
                    var bcCms = new Org.BouncyCastle.Cms.CmsSignedData(cmsBytes);
                    var bcSigner = bcCms.GetSignerInfos().GetSigners()
                        .Cast<Org.BouncyCastle.Cms.SignerInformation>()
                        .FirstOrDefault();
                    if (bcSigner is not null)
                        tspInfo = TimestampHelper.ExtractFromBcSignerInfo(bcSigner);
                }
            }
            catch { /* метка времени отсутствует или не читается */ }

            return new VerifyResult
            {
                Valid = valid,
                SignerSubject = pkcs7.GetSigningCertificate()?.GetSubjectDN()?.ToString(),
                SigningTime = pkcs7.GetSignDate().ToString("o"),
                Message = valid ? "Подпись действительна" : "Подпись недействительна",
                HasTimestamp = tspInfo is not null,
                TspTime = tspInfo?.Time,
                TspSerial = tspInfo?.Serial,
                TspIssuer = tspInfo?.Issuer,
                TspPolicyOid = tspInfo?.PolicyOid,
            };
        }
        catch (Exception ex)
        {
            return VerifyResult.Invalid(ex.Message);
        }
    }

    /// <summary>
    /// Обрезает нулевой padding из PDF-hex строки /Contents.
    /// PDF резервирует 8192 байт под место в файле, хвост заполнен нулями.
    /// Мы декодируем только первый ASN.1 SEQUENCE по длине указанной в его заголовке.
    /// </summary>
    private static byte[] TrimDerPadding(byte[] raw)
    {
        // Input that is not a SEQUENCE, or is shorter than 4 bytes, has its trailing zeros
        // stripped instead. Otherwise the header is read. For example, 30 82 12 34 gives two
        // length bytes, totalLen 0x1234 = 4660, pos 4 and end 4664. If end runs past the array,
        // the input is returned whole.
        if (raw.Length < 4 || raw[0] != 0x30) return raw.AsSpan().TrimEnd((byte)0).ToArray();
        int pos = 1;
        int totalLen;
        if ((raw[pos] & 0x80) == 0)
        {
            totalLen = raw[pos++];
        }
        else
        {
            int numLenBytes = raw[pos++] & 0x7F;
            totalLen = 0;
            for (int i = 0; i < numLenBytes && pos < raw.Length; i++)
                totalLen = (totalLen << 8) | raw[pos++];
        }
        int end = pos + totalLen;
        return end <= raw.Length ? raw[..end] : raw;
    }
}

/// <summary>
/// Adapts a .NET RSA or ECDSA key to iText's signing interface.
/// </summary>
internal sealed class ExternalSignature(AsymmetricAlgorithm key) : iText.Signatures.IExternalSignature
{
    /// <summary>
    /// Fixed at construction. Any non-RSA key reports ECDSA, but Sign accepts only RSA or ECDsa.
    /// </summary>
    private readonly bool _isRsa = key is RSA;

    public string GetDigestAlgorithmName() => "SHA-256";

    public string GetSignatureAlgorithmName()
        => _isRsa ? "SHA256withRSA" : "SHA256withECDSA";

    public iText.Signatures.ISignatureMechanismParams? GetSignatureMechanismParameters() => null;

    /// <summary>
    /// The message is hashed here with SHA-256; RSA uses PKCS#1 v1.5 padding.
    /// </summary>
    public byte[] Sign(byte[] message) => key switch
    {
        RSA rsa => rsa.SignData(message, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1),
        // CMS ждёт подпись ECDSA в DER (SEQUENCE { r, s }), а не r||s
        ECDsa ecdsa => ecdsa.SignData(message, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence),
        _ => throw new CryptographicException("Неподдерживаемый алгоритм ключа"),
    };
}
