/*
 * Produces and checks CMS signatures. SignAsync builds a one-signer SignedCms with .NET, adding a
 * signing-time attribute and, for every format except PKCS7, an ESS signing-certificate-v2
 * attribute. For CAdES-T it then re-parses the encoded result with BouncyCastle, hashes the
 * signer's signature value, requests a timestamp token and writes it into the unsigned attributes.
 * Verify decodes and checks the signature and chain with SignedCms, then parses the same bytes
 * again with BouncyCastle to read any timestamp. Every failure in Verify becomes an invalid result
 * rather than an exception. The Der and Concat helpers hand-assemble the ESS attribute value.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;

namespace Solvodor.Crypto.Signing;

public sealed class CmsSignatureService
{
    // OID атрибута ESS: signing-certificate-v2 (RFC 5035)
    //  id-smime = 1.2.840.113549.1.9.16: id-aa-signing-certificate-v2 = .2.47
    private static readonly Oid SigCertV2Oid = new("1.2.840.113549.1.9.16.2.47");

    /// <summary>
    /// The format is matched case-insensitively. "PKCS7" gives plain CMS, any other string (unknown
    /// ones included) gets the CAdES attribute, and only "CAdES-T" also gets a timestamp. The
    /// result is the DER-encoded ContentInfo.
    /// </summary>
    public async Task<byte[]> SignAsync(string format, byte[] data, SigningKey key,
        string? tspUrl, bool detached = true, CancellationToken ct = default)
    {
        // For example, "cades-bes" gives true and "pkcs7" gives false.
        var cades = !format.Equals("PKCS7", StringComparison.OrdinalIgnoreCase);
        var cms = SignCms(data, key, cades, detached);

        // Для CAdES-T — добавляем метку времени как timeStampToken в unsignedAttrs
        if (format.Equals("CAdES-T", StringComparison.OrdinalIgnoreCase))
        {
            // The URL is checked only in this branch, so a URL passed with any other format is
            // ignored.
            if (string.IsNullOrWhiteSpace(tspUrl))
                throw new InvalidOperationException("Для CAdES-T нужен URL TSP-сервера");

            // Метка времени покрывает хэш подписи (signatureValue), детерминированный для PKCS#1
            var sigDigest = SHA256.HashData(GetSignatureBytes(cms));
            var tsToken = await TimestampHelper.RequestAsync(tspUrl, sigDigest, ct);
            // The token goes into unsigned attributes, which the signature does not cover, so
            // adding it leaves the signature value unchanged.
            cms = EmbedTimestamp(cms, tsToken);
        }

        return cms;
    }

    /// <summary>
    /// A null detachedData means the content is expected inside the signature; otherwise it is
    /// supplied as detached content.
    /// </summary>
    public VerifyResult Verify(byte[] signature, byte[] detachedData)
    {
        try
        {
            var cms = detachedData is not null
                ? new SignedCms(new ContentInfo(detachedData), detached: true)
                : new SignedCms();

            // Decode throws on malformed bytes and CheckSignature throws on a bad signature or an
            // untrusted chain; the outer catch turns both into an invalid result.
            cms.Decode(signature);
            // Проверяется и подпись, и цепочка сертификата подписанта до доверенного корня
            cms.CheckSignature(verifySignatureOnly: false);

            // Only the first signer's subject and signing time are reported.
            var signer = cms.SignerInfos.Cast<SignerInfo>().FirstOrDefault();
            Pkcs9SigningTime? signingTime = null;
            if (signer is not null)
            {
                // The break leaves only the inner loop, so a later signing-time value would
                // replace an earlier one.
                foreach (CryptographicAttributeObject attr in signer.SignedAttributes)
                    foreach (AsnEncodedData val in attr.Values)
                        if (val is Pkcs9SigningTime sst) { signingTime = sst; break; }
            }

            // Попытка прочитать метку времени из unsignedAttrs через BouncyCastle
            TspInfo? tspInfo = null;
            // This second parse exists only to reach the unsigned attributes. Its errors are
            // swallowed so that a missing timestamp does not invalidate a good signature.
            try
            {
                var bcCms = new Org.BouncyCastle.Cms.CmsSignedData(signature);
                var bcSigner = bcCms.GetSignerInfos().GetSigners()
                                    .Cast<Org.BouncyCastle.Cms.SignerInformation>()
                                    .FirstOrDefault();
                if (bcSigner is not null)
                    tspInfo = TimestampHelper.ExtractFromBcSignerInfo(bcSigner);
            }
            catch { /* метка времени отсутствует или не читается */ }

            // Valid is always true here because every check failure has already thrown. The "o"
            // format gives a round-trip ISO 8601 string.
            return new VerifyResult
            {
                Valid = true,
                SignerSubject = signer?.Certificate?.Subject,
                SigningTime = signingTime is not null ? signingTime.SigningTime.ToString("o") : null,
                Message = "Подпись действительна",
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

    // ── Вспомогательные методы ───────────────────────────────────────────────

    private static byte[] SignCms(byte[] data, SigningKey key, bool cades, bool detached)
    {
        var content = new ContentInfo(data);
        var cms = new SignedCms(content, detached);
        // EndCertOnly embeds just the signer's certificate, with no intermediates or root.
        var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, key.Certificate, key.PrivateKey)
        {
            DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1", "SHA256"),
            IncludeOption = X509IncludeOption.EndCertOnly,
        };
        // The time comes from the local clock in UTC and, as a signed attribute, is covered by the
        // signature.
        signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));

        if (cades)
            signer.SignedAttributes.Add(BuildEssCertV2(key.Certificate));

        // When key.Silent is true, no interactive prompt is allowed while the key is used.
        cms.ComputeSignature(signer, key.Silent);
        return cms.Encode();
    }

    /// <summary>
    /// First() throws if there are no signers; SignCms always produces exactly one.
    /// </summary>
    private static byte[] GetSignatureBytes(byte[] cms)
    {
        var bcCms = new Org.BouncyCastle.Cms.CmsSignedData(cms);
        return bcCms.GetSignerInfos().GetSigners()
                    .Cast<Org.BouncyCastle.Cms.SignerInformation>()
                    .First()
                    .GetSignature();
    }

    /// <summary>
    /// Добавляет токен метки времени в unsignedAttrs первого SignerInfo.
    /// Используем BouncyCastle т.к. SignedCms .NET не позволяет работать с unsignedAttrs.
    /// </summary>
    private static byte[] EmbedTimestamp(byte[] cmsData, byte[] tsTokenBytes)
    {
        var bcCms = new Org.BouncyCastle.Cms.CmsSignedData(cmsData);
        var signers = bcCms.GetSignerInfos().GetSigners().Cast<Org.BouncyCastle.Cms.SignerInformation>().ToList();
        // With no signer there is nowhere to put the token, so the CMS is returned without a
        // timestamp.
        if (signers.Count == 0) return cmsData;

        var tsOid = new DerObjectIdentifier(TimestampHelper.TsTokenOid);
        var tsAsn1 = Asn1Object.FromByteArray(tsTokenBytes);

        // Only the signer at index 0 receives the token; any others pass through untouched.
        var updated = signers.Select((s, i) =>
        {
            if (i != 0) return s;
            var existing = s.UnsignedAttributes ?? new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector());
            var newAttrs = existing.Add(tsOid, tsAsn1);
            return Org.BouncyCastle.Cms.SignerInformation.ReplaceUnsignedAttributes(s, newAttrs);
        }).ToList();

        // ReplaceSigners keeps the certificates and content of the original and substitutes only
        // the signer infos.
        var newStore = new Org.BouncyCastle.Cms.SignerInformationStore(updated);
        var newCms = Org.BouncyCastle.Cms.CmsSignedData.ReplaceSigners(bcCms, newStore);
        return newCms.GetEncoded();
    }

    /// <summary>
    /// Строит ESS signing-certificate-v2 атрибут (RFC 5035).
    /// SigningCertificateV2 := SEQUENCE { certs: SEQUENCE OF ESSCertIDv2 }
    /// ESSCertIDv2 := SEQUENCE { hashAlgorithm, certHash: OCTET STRING (SHA-256) }
    /// </summary>
    private static AsnEncodedData BuildEssCertV2(X509Certificate2 cert)
    {
        // Хэш сертификата SHA-256
        var certHash = SHA256.HashData(cert.RawData);

        // OID sha-256: 2.16.840.1.101.3.4.2.1
        // DER: 06 09 60 86 48 01 65 03 04 02 01
        byte[] sha256Oid = [0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01];

        // ESSCertIDv2: SEQUENCE { AlgorithmIdentifier (SEQUENCE { OID }), OCTET STRING certHash }
        var algId = Der(0x30, sha256Oid);                          // SEQ { OID }
        var hashOct = Der(0x04, certHash);                         // OCTET STRING { certHash }
        // Sizes: algId is 2+11=13 bytes, hashOct is 2+32=34 bytes, and their 47-byte concatenation
        // wrapped here gives 49 bytes.
        var essCertIdV2 = Der(0x30, Concat(algId, hashOct));       // SEQ { SEQ{OID}, OCTET STRING }

        // SigningCertificateV2: SEQ { SEQ { ESSCertIDv2 } }
        var essCertList = Der(0x30, essCertIdV2);                  // SEQ (certs)
        // The list becomes 51 bytes and the outer value 53. Every length is under 128, so Der uses
        // its one-byte form throughout.
        var sigCertV2 = Der(0x30, essCertList);                    // SEQ (SigningCertificateV2)

        // OID id-aa-signing-certificate-v2: 1.2.840.113549.1.9.16.2.47
        // Атрибут: SEQ { OID, SET { SigningCertificateV2 } } — SET добавляет SignedCms, здесь только значение
        return new AsnEncodedData(SigCertV2Oid, sigCertV2);
    }

    /// <summary>
    /// Writes tag, definite length and content. Lengths under 128 take one byte, lengths under 256
    /// take 0x81 plus one byte, and larger ones take 0x82 plus two big-endian bytes. For example,
    /// 200 bytes gives 81 C8 and 300 gives 82 01 2C.
    /// </summary>
    private static byte[] Der(byte tag, byte[] content)
    {
        using var ms = new System.IO.MemoryStream();
        ms.WriteByte(tag);
        int len = content.Length;
        if (len < 128)
        {
            ms.WriteByte((byte)len);
        }
        else if (len < 256)
        {
            ms.WriteByte(0x81);
            ms.WriteByte((byte)len);
        }
        else
        {
            ms.WriteByte(0x82);
            ms.WriteByte((byte)(len >> 8));
            ms.WriteByte((byte)(len & 0xFF));
        }
        ms.Write(content);
        return ms.ToArray();
    }

    private static byte[] Concat(byte[] a, byte[] b)
    {
        var r = new byte[a.Length + b.Length];
        a.CopyTo(r, 0);
        b.CopyTo(r, a.Length);
        return r;
    }
}
