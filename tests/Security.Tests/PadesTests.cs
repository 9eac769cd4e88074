/*
 * Builds a one-page PDF with PdfSharp and has the host sign and verify it in one format from
 * StringResources. Signers are imported as PFX and trusted as roots before the first verification,
 * because verification builds the chain and a running host reads its roots once. An EC and an RSA
 * signer verify and an untrusted one does not. A second signature keeps the first revision's bytes
 * as a prefix, a flipped byte fails, and a PDF with no signature gets its own message.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;

namespace Security.Tests;

public class PadesTests
{
    /// <summary>A one-page PDF with a line of text.</summary>
    internal static string MakePdf()
    {
        // The page holds only a line; the base64 result is what the host takes as data.
        using var document = new PdfSharp.Pdf.PdfDocument();
        var page = document.AddPage();
        using (var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
            gfx.DrawLine(PdfSharp.Drawing.XPens.Black, 50, 50, 300, 50);
        using var stream = new MemoryStream();
        document.Save(stream);
        return Convert.ToBase64String(stream.ToArray());
    }

    [Fact]
    public void A_PAdES_BES_signature_verifies_and_a_changed_byte_or_no_signature_does_not()
    {
        using var host = new HostProcess();
        // A Cyrillic subject, later expected inside signerSubject.
        var cert = TestCerts.Import(host, "CN=Иван Петров, O=Tests");
        TestCerts.TrustAsRoot(host, cert);
        var format = StringResources.GetString47();
        // An EC key signs too: CMS takes its ECDSA value DER-encoded.
        using var ecKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // Created from the key, so the certificate carries the private key and PfxBase64 can
        // export it.
        using var ec = new CertificateRequest("CN=EC Signer, O=Tests", ecKey, HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        host.Ok(StringResources.GetString122(), new { pfx = TestCerts.PfxBase64(ec), password = TestCerts.Password });
        // All TrustAsRoot calls come before the first verification below.
        TestCerts.TrustAsRoot(host, ec);
        var ecSigned = host.Ok(StringResources.GetString115(),
            new { thumbprint = ec.Thumbprint, data = MakePdf(), format }).GetProperty("signature").GetString()!;
        var ecResult = host.Ok(StringResources.GetString123(), new { signature = ecSigned, format });
        Assert.True(ecResult.GetProperty("valid").GetBoolean(), ecResult.ToString());
        // The signer's chain is built too: an untrusted self-signed signer is invalid.
        var untrusted = TestCerts.Import(host, "CN=Untrusted, O=Tests");
        var other = host.Ok(StringResources.GetString115(),
            new { thumbprint = untrusted.Thumbprint, data = MakePdf(), format }).GetProperty("signature").GetString()!;
        Assert.False(host.Ok(StringResources.GetString123(), new { signature = other, format }).GetProperty("valid").GetBoolean());

        var signed = host.Ok(StringResources.GetString115(),
            new { thumbprint = cert.Thumbprint, data = MakePdf(), format }).GetProperty("signature").GetString()!;
        var result = host.Ok(StringResources.GetString123(), new { signature = signed, format });
        Assert.True(result.GetProperty("valid").GetBoolean(), result.ToString());
        Assert.Contains("CN=Иван Петров", result.GetProperty("signerSubject").GetString());

        // Signing again adds the stamp and signature as updates: the first signed revision stays byte for byte.
        var twice = host.Ok(StringResources.GetString115(),
            new { thumbprint = cert.Thumbprint, data = signed, format }).GetProperty("signature").GetString()!;
        // The first once.Length bytes of the twice-signed PDF must equal the once-signed PDF.
        var once = Convert.FromBase64String(signed);
        Assert.Equal(once, Convert.FromBase64String(twice)[..once.Length]);
        result = host.Ok(StringResources.GetString123(), new { signature = twice, format });
        Assert.True(result.GetProperty("valid").GetBoolean(), result.ToString());

        var tampered = Convert.FromBase64String(signed);
        tampered[7] ^= 0x01; // the header's version digit, inside the first signed range
        result = host.Ok(StringResources.GetString123(), new { signature = Convert.ToBase64String(tampered), format });
        Assert.False(result.GetProperty("valid").GetBoolean());

        // An unsigned PDF: not valid, with the no-signatures message.
        result = host.Ok(StringResources.GetString123(), new { signature = MakePdf(), format });
        Assert.False(result.GetProperty("valid").GetBoolean());
        Assert.Equal("Подписи не найдены", result.GetProperty("message").GetString());
    }
}
