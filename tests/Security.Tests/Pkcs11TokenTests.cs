/*
 * SoftHsmToken makes a SoftHSM2 token in a temp folder, initialises it with softhsm2-util, reads
 * its slot and serial back from the tool output, and writes a test certificate and its private key
 * with pkcs11-tool under one id. Each test starts a host with the fixture's Env so it opens the
 * same token folder. The tests check token listing, certificate lookup, PIN handling and signing,
 * then that decryption reaches the token and its error text comes back.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Common;
using Solvodor.Crypto.Core.Crypto;

namespace Security.Tests;

/// <summary>
/// A SoftHSM2 token in a temp folder (SOFTHSM2_CONF for the host) holding an RSA-2048 key and its
/// certificate under CKA_ID 01. pkcs11.config.json in the test output names the module.
/// </summary>
public sealed class SoftHsmToken
{
    /// <summary>
    /// Module path, label and user PIN shared with the host requests; the security officer PIN is
    /// passed inline.
    /// </summary>
    public const string Module = "/usr/lib/softhsm/libsofthsm2.so", Label = "Test Token", Pin = "1234";
    /// <summary>
    /// Holds only SOFTHSM2_CONF; given to every HostProcess and every Run so all see the same
    /// tokens.
    /// </summary>
    public Dictionary<string, string> Env { get; } = new();
    /// <summary>
    /// Made once per fixture with its private key, which is exported to the token.
    /// </summary>
    public X509Certificate2 Cert { get; } = TestCerts.Create("CN=Token Signer, O=Tests");
    public ulong SlotId { get; }
    public string Serial { get; }

    public SoftHsmToken()
    {
        var dir = Directory.CreateTempSubdirectory("softhsm").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "tokens"));
        // The assignment stores the config path in Env and names the file to write: token folder
        // plus file backend.
        File.WriteAllText(Env["SOFTHSM2_CONF"] = Path.Combine(dir, "softhsm2.conf"), $"directories.tokendir = {dir}/tokens\nobjectstore.backend = file\n");
        // The slot id is the text after the last "slot " in the output, e.g. "... to slot 12345"
        // gives 12345; ulong.Parse throws on anything else.
        SlotId = ulong.Parse(Run("softhsm2-util", "--init-token", "--free", "--label", Label, "--pin", Pin, "--so-pin", "5678").Split("slot ")[^1].Trim());
        // First serial number in the slot listing, or empty if none matches.
        Serial = Regex.Match(Run("softhsm2-util", "--show-slots"), @"Serial number:\s+(\S+)").Groups[1].Value;
        // Key as PKCS#8 DER and certificate as DER, written to the token below with the same id 01
        // and label.
        File.WriteAllBytes(Path.Combine(dir, "key.der"), Cert.GetRSAPrivateKey()!.ExportPkcs8PrivateKey());
        File.WriteAllBytes(Path.Combine(dir, "cert.der"), Cert.RawData);
        foreach (var (file, type) in new[] { ("key.der", "privkey"), ("cert.der", "cert") })
            Run("pkcs11-tool", "--module", Module, "--login", "--pin", Pin, "--write-object", Path.Combine(dir, file), "--type", type, "--id", "01", "--label", "signer");
    }

    /// <summary>
    /// Stderr is read asynchronously while stdout is read to the end, so neither pipe can fill and
    /// stall the tool; a non-zero exit fails with both outputs.
    /// </summary>
    private string Run(string tool, params string[] args)
    {
        var psi = new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.Environment["SOFTHSM2_CONF"] = Env["SOFTHSM2_CONF"];
        using var process = Process.Start(psi)!;
        var stderr = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, tool + ": " + output + stderr.Result);
        return output;
    }
}

public class Pkcs11TokenTests(SoftHsmToken token) : IClassFixture<SoftHsmToken>
{
    private string Thumbprint => token.Cert.Thumbprint;
    private static readonly string Data = Convert.ToBase64String("token data"u8.ToArray());

    [Fact]
    public void Tokens_of_a_module_are_listed_and_a_module_that_does_not_load_fails()
    {
        using var host = new HostProcess(token.Env);
        var tokens = host.Ok(StringResources.GetString124(), new { pkcs11Library = SoftHsmToken.Module }).GetProperty("tokens");
        // Single by label: other slots may be listed, but exactly one token with this label.
        var info = tokens.EnumerateArray().Single(t => t.GetProperty("label").GetString() == SoftHsmToken.Label);

        // Slot and serial must match what softhsm2-util reported when the fixture ran it.
        Assert.Equal(token.SlotId, info.GetProperty("slotId").GetUInt64());
        Assert.Equal("SoftHSM project", info.GetProperty("manufacturer").GetString());
        Assert.Equal("SoftHSM v2", info.GetProperty("model").GetString());
        Assert.Equal(token.Serial, info.GetProperty("serialNumber").GetString());
        Assert.True(info.GetProperty("loginRequired").GetBoolean());
        // A module path that does not exist fails with text starting with GetString94's value.
        Assert.StartsWith(StringResources.GetString94(), host.Fail(StringResources.GetString124(), new { pkcs11Library = "/nonexistent/libnone.so" }));
    }

    [Fact]
    public void The_token_certificate_is_listed_and_resolved_by_thumbprint_with_the_token_source()
    {
        using var host = new HostProcess(token.Env);
        // Expected source: a prefix from StringResources followed by the token label.
        var source = StringResources.GetString99() + SoftHsmToken.Label;
        var listed = host.Ok(StringResources.GetString117()).GetProperty("certificates").EnumerateArray()
            .Single(c => c.GetProperty("thumbprint").GetString() == Thumbprint);
        // No deviceId here: the token certificate resolves by thumbprint alone.
        var info = host.Ok(StringResources.GetString118(), new { thumbprint = Thumbprint }).GetProperty("certificate");

        foreach (var cert in new[] { listed, info })
        {
            Assert.Equal(source, cert.GetProperty("source").GetString());
            Assert.Equal(Convert.ToBase64String(token.Cert.RawData), cert.GetProperty("certBase64").GetString());
        }
    }

    [Fact]
    public void The_token_key_signs_CAdES_XAdES_and_raw_data_once_the_PIN_is_right()
    {
        using var host = new HostProcess(token.Env);
        string sign = StringResources.GetString115(), cades = StringResources.GetString128();

        // No PIN and a wrong PIN fail with two different texts.
        Assert.Equal(StringResources.GetString103(), host.Fail(sign, new { thumbprint = Thumbprint, data = Data, format = cades }));
        Assert.Equal(StringResources.GetString104(), host.Fail(sign, new { thumbprint = Thumbprint, data = Data, format = cades, pin = "0000" }));
        // The wrong PIN is cached now; setTokenPin replaces it, so a sign without PIN works.
        host.Ok(StringResources.GetString125(), new { thumbprint = Thumbprint, pin = SoftHsmToken.Pin });
        // No PIN sent: the one cached by the call above is used.
        var raw = host.Ok(StringResources.GetString119(), new { thumbprint = Thumbprint, data = Data });
        using var publicKey = token.Cert.GetRSAPublicKey()!;
        Assert.True(publicKey.VerifyData("token data"u8, Convert.FromBase64String(raw.GetProperty("signatureBase64").GetString()!),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        // Verification also builds the signer's chain: the host's user trusts the certificate as a root.
        TestCerts.TrustAsRoot(host, token.Cert);
        // Each format is signed with an explicit PIN and verified by the host.
        foreach (var format in new[] { cades, StringResources.GetString46() })
        {
            var signature = host.Ok(sign, new { thumbprint = Thumbprint, data = Data, format, pin = SoftHsmToken.Pin }).GetProperty("signature").GetString();
            var result = host.Ok(StringResources.GetString123(), new { signature, format });
            Assert.True(result.GetProperty("valid").GetBoolean(), result.ToString());
        }
    }

    [Fact]
    public void A_payload_for_the_token_certificate_reaches_the_token_key_which_refuses_OAEP_SHA256()
    {
        using var host = new HostProcess(token.Env);
        // Encryption needs only the certificate, so the payload is checked here with the fixture's
        // own private key.
        var cipher = host.Ok(StringResources.GetString120(), new { thumbprint = Thumbprint, data = Data }).GetProperty("cipher").GetString()!;
        Assert.Equal("token data"u8.ToArray(), Encryptor.Decrypt(Convert.FromBase64String(cipher), token.Cert.GetRSAPrivateKey()!));

        // A wrong PIN fails before decryption is tried.
        Assert.Equal(StringResources.GetString104(), host.Fail(StringResources.GetString121(), new { thumbprint = Thumbprint, data = cipher, pin = "0000" }));
        // SoftHSM 2.6 takes CKM_RSA_PKCS_OAEP with SHA-1 only: C_DecryptInit answers CKR_ARGUMENTS_BAD,
        // and that Pkcs11Exception comes back as the failure text.
        var error = host.Fail(StringResources.GetString121(), new { thumbprint = Thumbprint, data = cipher, pin = SoftHsmToken.Pin });
        Assert.Contains("C_DecryptInit", error);
        Assert.Contains(nameof(Net.Pkcs11Interop.Common.CKR.CKR_ARGUMENTS_BAD), error);
        // The host still answers after the token's failure.
        Assert.True(host.Ok(StringResources.GetString112()).GetProperty("alive").GetBoolean());
    }
}
