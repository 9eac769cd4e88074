using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509.Store;

namespace Solvodor.Crypto.Signing;

// Штатный RFC 3161 timestamp (OID 1.2.840.113549.1.9.16.2.14).
internal sealed record TspInfo(
    string? Time,
    string? Serial,
    string? Issuer,
    string? PolicyOid
);

internal static class TimestampHelper
{
    internal const string TsTokenOid = "1.2.840.113549.1.9.16.2.14";

    // SHA-256 хэш -> TimeStampRequest -> TimeStampToken от TSP-сервера.
    public static async Task<byte[]> RequestAsync(string tspUrl, byte[] hash, CancellationToken ct = default)
    {
        // The nonce is built from 8 random bytes with sign 1, so it is always non-negative;
        // Validate later checks that the response echoes it.
        var nonce = new BigInteger(1, RandomNumberGenerator.GetBytes(8));
        var gen = new TimeStampRequestGenerator();
        // Asks the authority to embed its certificate in the token, so the token's signer can be
        // identified without a separate lookup.
        gen.SetCertReq(true);
        var tsReq = gen.Generate(TspAlgorithms.Sha256, hash, nonce);

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        using var body = new ByteArrayContent(tsReq.GetEncoded());
        body.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
        var resp = await http.PostAsync(tspUrl, body, ct);
        resp.EnsureSuccessStatusCode();

        var tspResp = new TimeStampResponse(await resp.Content.ReadAsByteArrayAsync(ct));
        // Throws if the response status, nonce or imprint does not match this request, so a token
        // for a different hash is never returned.
        tspResp.Validate(tsReq);
        return tspResp.TimeStampToken?.GetEncoded()
               ?? throw new InvalidOperationException("TSP-сервер не вернул TimeStampToken");
    }

    // TimeStampToken из отдельного закодированного RFC 3161 токена над stampedData.
    public static TspInfo? ExtractFromTokenBytes(byte[] tokenBytes, byte[] stampedData)
    {
        // Any parse failure, or an imprint that is not of stampedData, yields null instead of an
        // exception, so callers treat malformed or foreign tokens as having no timestamp.
        try
        {
            var asn = Asn1Object.FromByteArray(tokenBytes);
            var ci = ContentInfo.GetInstance(asn); // tokenBytes — ContentInfo
            return BuildInfo(new TimeStampToken(ci), stampedData);
        }
        catch { return null; }
    }

    // Штатно — как неподписываемый атрибут id-aa-TimeStampToken
    // (RFC 3161 §2.4.1) непосредственно в SignerInfo.
    public static TspInfo? ExtractFromBcSignerInfo(SignerInformation si)
    {
        try
        {
            // Only the first value of the timestamp attribute is read; any further values are
            // ignored. The token must be over this signer's signature value.
            var attr = si.UnsignedAttributes?[new DerObjectIdentifier(TsTokenOid)];
            if (attr is null) return null;
            var ci = ContentInfo.GetInstance(attr.AttrValues[0].ToAsn1Object());
            return BuildInfo(new TimeStampToken(ci), si.GetSignature());
        }
        catch { return null; }
    }

    private static TspInfo? BuildInfo(TimeStampToken ts, byte[] stampedData)
    {
        var info = ts.TimeStampInfo;
        // Токен другой подписи (отпечаток не от stampedData) меткой этой подписи не считается
        if (!Org.BouncyCastle.Utilities.Arrays.AreEqual(info.GetMessageImprintDigest(),
                DigestUtilities.CalculateDigest(info.MessageImprintAlgOid, stampedData)))
            return null;
        string? issuer = null;
        // Issuer stays null when the signer ID cannot be read as a store selector; the rest of the
        // info is still returned.
        try { issuer = ((X509CertStoreSelector)ts.SignerID).Issuer?.ToString(); } catch { }
        return new TspInfo(
            info.GenTime.ToUniversalTime().ToString("o"),
            info.SerialNumber.ToString(),
            issuer,
            info.Policy);
    }
}
