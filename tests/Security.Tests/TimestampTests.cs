/*
 * Runs the host against a local TimeStampServer stub to check three things: that CAdES-T, XAdES-T
 * and PAdES-T signatures carry and report a time-stamp token, that a token moved over from another
 * signature is not accepted as this one's, and that XAdES stamps the SignatureValue element. A
 * second test checks the errors for an absent or unreachable TSP URL.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Common;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Stubs.TimeStamp;

namespace Security.Tests;

public class TimestampTests
{
    [Fact]
    public void CAdES_T_XAdES_T_and_PAdES_T_carry_the_time_stamp_authoritys_token()
    {
        using var tsa = TimeStampServer.Start();
        using var host = new HostProcess();
        var cert = TestCerts.Import(host);
        TestCerts.TrustAsRoot(host, cert);
        var xml = Convert.ToBase64String(Encoding.UTF8.GetBytes("<order><id>7</id></order>"));

        foreach (var (format, data) in new[]
                 {
                     (StringResources.GetString127(), Convert.ToBase64String("time-stamped"u8.ToArray())),
                     (StringResources.GetString50(), xml),
                     (StringResources.GetString52(), PadesTests.MakePdf()),
                 })
        {
            // Local helper, so that a second signature with the same format and TSP URL can be
            // made for the token swap below.
            string Sign(string data) => host.Ok(StringResources.GetString115(),
                new { thumbprint = cert.Thumbprint, data, format, tspUrl = tsa.Url }).GetProperty("signature").GetString()!;
            var signature = Sign(data);
            var result = host.Ok(StringResources.GetString123(), new { signature, format });
            Assert.True(result.GetProperty("valid").GetBoolean(), format + ": " + result);
            Assert.True(result.GetProperty("hasTimestamp").GetBoolean(), format);
            Assert.False(string.IsNullOrEmpty(result.GetProperty("tspTime").GetString()));
            Assert.False(string.IsNullOrEmpty(result.GetProperty("tspSerial").GetString()));
            Assert.Contains("Test Time-Stamp Authority", result.GetProperty("tspIssuer").GetString());
            Assert.Equal(TimeStampServer.PolicyOid, result.GetProperty("tspPolicyOid").GetString());
            // PAdES skips the token-swap checks.
            if (format == StringResources.GetString52()) continue;

            // A token taken from another signature is no time stamp of this one.
            var (first, second) = (Convert.FromBase64String(signature), Convert.FromBase64String(Sign(Convert.ToBase64String("<other/>"u8.ToArray()))));
            var xades = format == StringResources.GetString50();
            // For XAdES the base64 token text in the XML is swapped; for CMS the first signer's
            // unsigned attributes are replaced with the other signature's.
            var swapped = xades ? Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(first).Replace(XadesToken(first), XadesToken(second)))
                : CmsWithTokenOf(first, second);
            result = host.Ok(StringResources.GetString123(), new { signature = Convert.ToBase64String(swapped), format });
            // The signature itself stays valid, since the token sits outside what is signed, but
            // it must no longer count as time-stamped.
            Assert.True(result.GetProperty("valid").GetBoolean(), format + ": " + result);
            Assert.False(result.GetProperty("hasTimestamp").GetBoolean(), format);
            if (!xades) continue;

            // XAdES time-stamps the canonical ds:SignatureValue element.
            var value = Regex.Match(Encoding.UTF8.GetString(first), "<SignatureValue>([^<]+)<").Groups[1].Value;
            var token = new TimeStampToken(new CmsSignedData(Convert.FromBase64String(XadesToken(first))));
            // The imprint must be the SHA-256 of the SignatureValue element with the XMLDSig
            // namespace written on it, which is the form that canonicalizing the element on its
            // own yields.
            Assert.Equal(SHA256.HashData(Encoding.UTF8.GetBytes($"<SignatureValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\">{value}</SignatureValue>")),
                token.TimeStampInfo.GetMessageImprintDigest());
        }
    }

    /// <summary>
    /// Takes the text after the first "EncapsulatedTimeStamp&gt;" up to the next tag, which is the
    /// base64 token, or an empty string if there is none.
    /// </summary>
    private static string XadesToken(byte[] xml) => Regex.Match(Encoding.UTF8.GetString(xml), "EncapsulatedTimeStamp>([^<]+)<").Groups[1].Value;

    /// <summary>
    /// Both signatures are parsed with BouncyCastle; the result keeps the first one's content and
    /// signed attributes but takes the second one's unsigned attributes, where the CMS token lives.
    /// </summary>
    private static byte[] CmsWithTokenOf(byte[] cms, byte[] other)
    {
        var (data, from) = (new CmsSignedData(cms), new CmsSignedData(other));
        var signer = SignerInformation.ReplaceUnsignedAttributes(data.GetSignerInfos().GetSigners().First(),
            from.GetSignerInfos().GetSigners().First().UnsignedAttributes);
        return CmsSignedData.ReplaceSigners(data, new SignerInformationStore(signer)).GetEncoded();
    }

    [Fact]
    public void CAdES_T_without_a_url_and_PAdES_T_against_a_dead_url_answer_the_codes_errors()
    {
        using var host = new HostProcess();
        var cert = TestCerts.Import(host);

        // CAdES-T with no tspUrl fails with this fixed message.
        Assert.Equal("Для CAdES-T нужен URL TSP-сервера", host.Fail(StringResources.GetString115(),
            new { thumbprint = cert.Thumbprint, data = "AAEC", format = StringResources.GetString127() }));

        // Loopback port 9, where no TSP server is expected to answer; the error must name the URL
        // that failed.
        var deadUrl = "http://127.0.0.1:9/tsp";
        var error = host.Fail(StringResources.GetString115(), new
        {
            thumbprint = cert.Thumbprint, data = PadesTests.MakePdf(), format = StringResources.GetString52(), tspUrl = deadUrl,
        });
        Assert.Contains(deadUrl, error);
    }
}
