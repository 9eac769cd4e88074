/*
 * Drives a started HostProcess through the commands that use a key held in the user store, with
 * test certificates imported into CurrentUser/My: PFX import, listing, lookup, CMS and XML signing
 * with verification, raw signing, encryption and PIN storage. Helpers wrap the sign and verify
 * commands in base64 JSON and check the result fields. Some tests start a second host on the first
 * one's home directory, so certificates and trust written to disk carry over to it.
 */
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Common;

namespace Security.Tests;

/// <summary>Every action of the started host with a key in CurrentUser/My (on Linux under $HOME/.dotnet/corefx).</summary>
public class StoreKeyJobsTests
{
    private const string StoreSource = "CurrentUser/My";
    /// <summary>
    /// Plain non-XML payload; the XML tests sign it too, to cover the wrapped form, and its base64
    /// text is what gets swapped out there.
    /// </summary>
    private static readonly byte[] Text = Encoding.UTF8.GetBytes("store key data");
    private static readonly byte[] Xml = Encoding.UTF8.GetBytes("<doc><v>1</v></doc>");

    private static string B64(byte[] b) => Convert.ToBase64String(b);

    /// <summary>
    /// Calls the command from GetString115 with the thumbprint, base64 data, format and detached
    /// flag, and returns the decoded bytes of the response's signature field.
    /// </summary>
    private static byte[] Sign(HostProcess host, string thumbprint, byte[] data, string format, bool detached = false) =>
        Convert.FromBase64String(host.Ok(StringResources.GetString115(),
            new { thumbprint, data = B64(data), format, detached }).GetProperty("signature").GetString()!);

    /// <summary>
    /// Sends a signature to the command from GetString123; data stays a JSON null unless given, so
    /// attached signatures are checked on their own and detached ones against the supplied content.
    /// </summary>
    private static JsonElement Verify(HostProcess host, byte[] signature, string format, byte[]? data = null) =>
        host.Ok(StringResources.GetString123(), new { signature = B64(signature), data = data is null ? null : B64(data), format });

    /// <summary>
    /// Requires valid to be true and the signer subject to equal the certificate's; the assertion
    /// message carries the whole result JSON for diagnosis.
    /// </summary>
    private static void AssertValid(JsonElement result, X509Certificate2 cert, bool withTime = true)
    {
        Assert.True(result.GetProperty("valid").GetBoolean(), result.ToString());
        Assert.Equal(cert.Subject, result.GetProperty("signerSubject").GetString());
        // Callers pass withTime false for results that have no signing time to check, such as the
        // plain XMLDSig forms.
        if (!withTime) return;
        // The time is read as UTC and must fall between ten minutes before and one minute after
        // now, which allows for slow runs and small clock skew.
        var time = DateTime.Parse(result.GetProperty("signingTime").GetString()!, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        Assert.InRange(time, DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow.AddMinutes(1));
    }

    private static void AssertInvalid(JsonElement result)
    {
        Assert.False(result.GetProperty("valid").GetBoolean(), result.ToString());
        Assert.False(string.IsNullOrEmpty(result.GetProperty("message").GetString()));
    }

    /// <summary>
    /// Changes a text signature by replacing every occurrence of one string with another in its
    /// UTF-8 form; it is used only on XML signatures.
    /// </summary>
    private static byte[] Altered(byte[] signature, string from, string to) =>
        Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(signature).Replace(from, to));

    [Fact]
    public void Pfx_import_lands_in_the_user_store_and_a_wrong_password_fails_without_stopping_the_host()
    {
        using var host = new HostProcess();
        using var cert = TestCerts.Create();
        var dto = host.Ok(StringResources.GetString122(), new { pfx = TestCerts.PfxBase64(cert), password = TestCerts.Password })
            .GetProperty("certificate");

        Assert.Equal(cert.Thumbprint, dto.GetProperty("thumbprint").GetString());
        Assert.Equal(cert.Subject, dto.GetProperty("subject").GetString());
        Assert.True(dto.GetProperty("hasPrivateKey").GetBoolean());
        Assert.Equal(("RSA", 2048), (dto.GetProperty("keyAlgorithm").GetString(), dto.GetProperty("keySize").GetInt32()));
        Assert.Equal(B64(cert.RawData), dto.GetProperty("certBase64").GetString());
        Assert.Equal(new[] { "DigitalSignature", "NonRepudiation", "KeyEncipherment" },
            dto.GetProperty("keyUsage").EnumerateArray().Select(e => e.GetString()));
        // On Linux the user's My store is a directory under the host's home, and the imported
        // certificate's file name starts with its thumbprint, compared case-insensitively.
        var store = Path.Combine(host.Home, ".dotnet", "corefx", "cryptography", "x509stores", "my");
        Assert.Contains(Directory.GetFiles(store), f => Path.GetFileName(f).StartsWith(cert.Thumbprint, StringComparison.OrdinalIgnoreCase));

        // Re-importing with a wrong password must fail with a message, and the alive check that
        // follows shows that the failure did not end the host process.
        Assert.False(string.IsNullOrEmpty(host.Fail(StringResources.GetString122(), new { pfx = TestCerts.PfxBase64(cert), password = "wrong" })));
        Assert.True(host.Ok(StringResources.GetString112()).GetProperty("alive").GetBoolean());
    }

    [Fact]
    public void Listing_shows_the_store_certificates_with_their_source_after_a_restart()
    {
        string home;
        X509Certificate2 first, second;
        // The first host is disposed before the listing, so the second host, started on the same
        // home, can only see what the store kept on disk.
        using (var host = new HostProcess())
        {
            home = host.Home;
            first = TestCerts.Import(host, "CN=First, O=Tests");
            second = TestCerts.Import(host, "CN=Second, O=Tests");
        }

        using var again = new HostProcess(home: home);
        var list = again.Ok(StringResources.GetString117()).GetProperty("certificates").EnumerateArray().ToList();
        Assert.All(list, c => Assert.False(string.IsNullOrEmpty(c.GetProperty("source").GetString())));
        foreach (var cert in new[] { first, second })
        {
            var dto = Assert.Single(list, c => c.GetProperty("thumbprint").GetString() == cert.Thumbprint);
            Assert.Equal(StoreSource, dto.GetProperty("source").GetString());
            Assert.Equal(cert.Subject, dto.GetProperty("subject").GetString());
            Assert.True(dto.GetProperty("hasPrivateKey").GetBoolean());
        }
    }

    [Fact]
    public void Certificate_info_is_found_by_thumbprint_and_an_unknown_one_is_not_found()
    {
        using var host = new HostProcess();
        var cert = TestCerts.Import(host);
        // The thumbprint is sent in lower case while the reply carries the certificate's own form,
        // so the lookup ignores case.
        var dto = host.Ok(StringResources.GetString118(), new { thumbprint = cert.Thumbprint.ToLowerInvariant() }).GetProperty("certificate");
        Assert.Equal(cert.Thumbprint, dto.GetProperty("thumbprint").GetString());
        Assert.Equal(StoreSource, dto.GetProperty("source").GetString());
        Assert.True(dto.GetProperty("hasPrivateKey").GetBoolean());

        // Forty hex characters, the length of a SHA-1 thumbprint, that match no imported
        // certificate; the error text must end with them.
        var unknown = new string('A', 40);
        Assert.EndsWith(unknown, host.Fail(StringResources.GetString118(), new { thumbprint = unknown }));
        // A call with no parameters answers with the GetString42 text, the same error the other
        // tests get for an absent or blank argument.
        Assert.Equal(StringResources.GetString42(), host.Fail(StringResources.GetString118()));
    }

    [Fact]
    public void Cms_signatures_from_a_store_key_verify_and_altered_ones_do_not()
    {
        using var host = new HostProcess();
        var cert = TestCerts.Import(host);
        // CMS verification also builds the signer's chain: an untrusted self-signed signer is invalid.
        TestCerts.TrustAsRoot(host, cert);
        // Imported but never trusted, so its otherwise correct signature must verify as invalid.
        var untrusted = TestCerts.Import(host, "CN=Untrusted, O=Tests");
        AssertInvalid(Verify(host, Sign(host, untrusted.Thumbprint, Text, StringResources.GetString128()), StringResources.GetString128()));
        // The default branch (PKCS7) and both CAdES-BES names.
        foreach (var format in new[] { StringResources.GetString137(), StringResources.GetString128(), StringResources.GetString129() })
        {
            var attached = Sign(host, cert.Thumbprint, Text, format);
            AssertValid(Verify(host, attached, format), cert);
            // Only the CAdES names embed a signing-certificate-v2 attribute, and its hash must be
            // the SHA-256 of the signer's DER certificate.
            if (format != StringResources.GetString137())
                Assert.Equal(SHA256.HashData(cert.RawData), SigningCertificateV2Hash(attached));
            attached[^1] ^= 1;
            AssertInvalid(Verify(host, attached, format));

            var detached = Sign(host, cert.Thumbprint, Text, format, detached: true);
            AssertValid(Verify(host, detached, format, Text), cert);
            AssertInvalid(Verify(host, detached, format, Encoding.UTF8.GetBytes("other data")));
        }
        Assert.Equal(StringResources.GetString42(), host.Fail(StringResources.GetString115()));
    }

    /// <summary>The certificate hash of the CAdES signing-certificate-v2 attribute (RFC 5035).</summary>
    private static byte[] SigningCertificateV2Hash(byte[] cms)
    {
        // Decodes with the platform's SignedCms and reads the first signer's signed attributes;
        // Single throws unless exactly one of them has the signing-certificate-v2 OID.
        var signed = new System.Security.Cryptography.Pkcs.SignedCms();
        signed.Decode(cms);
        var attribute = signed.SignerInfos[0].SignedAttributes.Cast<System.Security.Cryptography.CryptographicAttributeObject>()
            .Single(a => a.Oid.Value == Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASigningCertificateV2.Id);
        // BouncyCastle parses the attribute value's DER, and the hash of its first certificate
        // identifier is returned.
        return Org.BouncyCastle.Asn1.Ess.SigningCertificateV2.GetInstance(attribute.Values[0].RawData).GetCerts()[0].GetCertHash();
    }

    [Fact]
    public void Xml_signatures_from_a_store_key_verify_for_xml_and_wrapped_data_and_altered_ones_do_not()
    {
        X509Certificate2 cert;
        string home;
        // XML verification also builds the signer's chain: an untrusted self-signed signer is invalid.
        using (var first = new HostProcess())
        {
            (cert, home) = (TestCerts.Import(first), first.Home);
            // Signed before TrustAsRoot, so the signer chain cannot be built and the result is
            // invalid; the trust added next is stored under the home that the second host reuses.
            AssertInvalid(Verify(first, Sign(first, cert.Thumbprint, Xml, StringResources.GetString46()), StringResources.GetString46()));
            TestCerts.TrustAsRoot(first, cert);
        }

        using var host = new HostProcess(home: home);
        // Records, for each format, whether its output is XAdES; both values must appear by the
        // end.
        var kinds = new HashSet<bool>();
        // XMLDSig and XAdES-BES, each under both of its names.
        foreach (var format in new[] { StringResources.GetString46(), StringResources.GetString48(), StringResources.GetString51(), StringResources.GetString53() })
        {
            var enveloped = Sign(host, cert.Thumbprint, Xml, format);
            var xades = Encoding.UTF8.GetString(enveloped).Contains("SignedProperties");
            kinds.Add(xades);
            if (xades) // XAdES IssuerSerial: the serial number as a decimal integer
                Assert.Contains($">{new BigInteger(cert.SerialNumberBytes.Span, isUnsigned: true, isBigEndian: true)}</ds:X509SerialNumber>",
                    Encoding.UTF8.GetString(enveloped));
            AssertValid(Verify(host, enveloped, format), cert, withTime: xades);
            // Changing the signed document's value inside the enveloped output must break
            // verification.
            AssertInvalid(Verify(host, Altered(enveloped, "<v>1</v>", "<v>2</v>"), format));

            // Non-XML data is signed too; the host wraps it, and replacing its base64 text with
            // another payload's must be caught.
            var wrapped = Sign(host, cert.Thumbprint, Text, format);
            AssertValid(Verify(host, wrapped, format), cert, withTime: xades);
            AssertInvalid(Verify(host, Altered(wrapped, B64(Text), B64(Xml)), format));

            foreach (var data in new[] { Xml, Text })
            {
                var detached = Sign(host, cert.Thumbprint, data, format, detached: true);
                AssertValid(Verify(host, detached, format, data), cert, withTime: xades);
                AssertInvalid(Verify(host, detached, format, Encoding.UTF8.GetBytes("<doc><v>2</v></doc>")));
            }
        }
        Assert.Equal(2, kinds.Count);
    }

    [Fact]
    public void Raw_signature_checks_out_with_the_certificates_public_key()
    {
        using var host = new HostProcess();
        var cert = TestCerts.Import(host);
        var data = host.Ok(StringResources.GetString119(), new { thumbprint = cert.Thumbprint, data = B64(Text) });

        Assert.Equal(cert.Thumbprint, data.GetProperty("thumbprint").GetString());
        Assert.Equal(B64(cert.RawData), data.GetProperty("certificateBase64").GetString());
        var signature = Convert.FromBase64String(data.GetProperty("signatureBase64").GetString()!);
        using var rsa = cert.GetRSAPublicKey()!;
        // The bare signature must be RSA PKCS#1 v1.5 over SHA-256 of the exact data bytes, and it
        // must fail for any other bytes.
        Assert.True(rsa.VerifyData(Text, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        Assert.False(rsa.VerifyData(Xml, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)] // libpcsclite finds no pcscd socket: as on a machine without the PC/SC service
    public void Encrypted_data_comes_back_through_the_store_key_when_no_card_holds_it(bool noPcscService)
    {
        // With the flag set, the host's environment points the PC/SC socket at a path that does
        // not exist.
        using var host = new HostProcess(noPcscService ? new Dictionary<string, string> { ["PCSCLITE_CSOCK_NAME"] = "/nonexistent/pcscd.comm" } : null);
        var cert = TestCerts.Import(host);
        var cipher = host.Ok(StringResources.GetString120(), new { thumbprint = cert.Thumbprint, data = B64(Text) })
            .GetProperty("cipher").GetString()!;

        var plain = host.Ok(StringResources.GetString121(), new { thumbprint = cert.Thumbprint, data = cipher });
        Assert.Equal(B64(Text), plain.GetProperty("decrypted").GetString());

        var altered = Convert.FromBase64String(cipher);
        // A flipped last byte makes decryption fail with a message, and the host must still answer
        // the alive check.
        altered[^1] ^= 1;
        Assert.False(string.IsNullOrEmpty(host.Fail(StringResources.GetString121(), new { thumbprint = cert.Thumbprint, data = B64(altered) })));
        Assert.True(host.Ok(StringResources.GetString112()).GetProperty("alive").GetBoolean());
    }

    [Fact]
    public void A_stored_token_pin_serves_later_sign_and_decrypt_and_an_empty_thumbprint_is_refused()
    {
        using var host = new HostProcess();
        var cert = TestCerts.Import(host);
        TestCerts.TrustAsRoot(host, cert);
        // Stores PIN 1234 for the certificate; signing, encrypting and decrypting afterwards must
        // still succeed.
        Assert.True(host.Ok(StringResources.GetString125(), new { thumbprint = cert.Thumbprint, pin = "1234" }).GetProperty("success").GetBoolean());

        AssertValid(Verify(host, Sign(host, cert.Thumbprint, Text, StringResources.GetString128()), StringResources.GetString128()), cert);
        var cipher = host.Ok(StringResources.GetString120(), new { thumbprint = cert.Thumbprint, data = B64(Text) }).GetProperty("cipher").GetString();
        Assert.Equal(B64(Text), host.Ok(StringResources.GetString121(), new { thumbprint = cert.Thumbprint, data = cipher })
            .GetProperty("decrypted").GetString());

        // A whitespace-only thumbprint is refused with the same GetString42 text as a call with no
        // parameters.
        Assert.Equal(StringResources.GetString42(), host.Fail(StringResources.GetString125(), new { thumbprint = " ", pin = "1234" }));
        Assert.Equal(StringResources.GetString42(), host.Fail(StringResources.GetString125()));
    }
}
