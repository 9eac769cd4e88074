/*
 * Starts pcscd in the foreground and two card processes from the Stubs.SmartCard program, each
 * given a type, PIN, port and the folder for its certificate files, and waits until each reports
 * insertion. VirtualCards is a class fixture, so one set of processes serves every test here,
 * while each test starts its own HostProcess and polls its listing until the three thumbprints
 * read from those files appear. Requests then name the reader as deviceId and carry the PIN, and
 * Dispose stops the processes newest first, so pcscd outlives the cards.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Common;
using Solvodor.Token.Cards.Pcsc;

// Card tests share one pcscd, and every host that lists certificates talks to its readers: no two
// tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests;

/// <summary>
/// Starts pcscd with vsmartcard's virtual reader and puts the card stand-ins in its two slots:
/// an mToken CryptoID in "Virtual PCD 00 00", an ePass2003 in "Virtual PCD 00 01".
/// </summary>
public sealed class VirtualCards : IDisposable
{
    /// <summary>
    /// PINs handed to the card processes at start; the tests send them as pin and use 0000 as a
    /// wrong PIN for either card.
    /// </summary>
    public const string MTokenPin = "1234", EPassPin = "5678";
    public const string MTokenReader = "Virtual PCD 00 00", EPassReader = "Virtual PCD 00 01";
    /// <summary>
    /// Every started process in start order; Dispose walks the list backwards, so pcscd, added
    /// first, is stopped last.
    /// </summary>
    private readonly List<Process> _processes = [];
    /// <summary>
    /// Passed as --cert-out to each card process; Cert reads NAME.cer from here, so the tests learn
    /// thumbprints without asking the host.
    /// </summary>
    public string CertDir { get; } = Directory.CreateTempSubdirectory("cards").FullName;

    public VirtualCards()
    {
        // Both output streams are redirected and read asynchronously at once so pcscd never blocks
        // on a full pipe; -f keeps it in the foreground as a child that Dispose can kill.
        var pcscd = Process.Start(new ProcessStartInfo("pcscd", "-f -a") { RedirectStandardOutput = true, RedirectStandardError = true })!;
        pcscd.BeginOutputReadLine();
        pcscd.BeginErrorReadLine();
        _processes.Add(pcscd);
        // Insertion order must match the reader constants: the tests expect this card under
        // MTokenReader and the next under EPassReader. Each card process gets its own port.
        Insert("mtoken", MTokenPin, 35963);
        Insert("epass", EPassPin, 35964);
    }

    /// <summary>
    /// Blocks until the card process writes a line containing "inserted", failing the fixture after
    /// 60 seconds.
    /// </summary>
    private void Insert(string type, string pin, int port)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var arg in new[] { "exec", typeof(Stubs.SmartCard.Program).Assembly.Location, type, pin,
                     "--port", port.ToString(), "--cert-out", CertDir })
            psi.ArgumentList.Add(arg);
        var card = Process.Start(psi)!;
        _processes.Add(card);
        // Runs on a task so Wait can time out; the loop also ends when stdout closes and ReadLine
        // returns null.
        var inserted = Task.Run(() => { while (card.StandardOutput.ReadLine() is { } line && !line.Contains("inserted")) { } });
        Assert.True(inserted.Wait(TimeSpan.FromSeconds(60)), type + " card was not taken by the reader");
        // Keeps draining stdout after insertion so the card process never stalls on a full pipe.
        Task.Run(() => card.StandardOutput.ReadToEnd());
    }

    public X509Certificate2 Cert(string name) => X509CertificateLoader.LoadCertificateFromFile(Path.Combine(CertDir, name + ".cer"));

    public void Dispose()
    {
        // Kill(true) takes each process tree; WaitForExit makes sure a card is gone before pcscd
        // is stopped.
        foreach (var process in Enumerable.Reverse(_processes))
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }
}

public class CardTests(VirtualCards cards) : IClassFixture<VirtualCards>
{
    private static readonly string Data = Convert.ToBase64String("card data"u8.ToArray());

    /// <summary>A host that sees all three card certificates (pcscd polls the reader).</summary>
    private HostProcess HostWithCards(out JsonElement[] listed)
    {
        var host = new HostProcess();
        // This order fixes the order of listed, which the first test pairs with its readers array.
        var wanted = new[] { "mtoken-exchange", "epass-exchange", "epass-signature" }.Select(n => cards.Cert(n).Thumbprint).ToArray();
        // At most 31 listings one second apart: at attempt 30 the assert fails with the host's
        // stderr if any certificate is still missing.
        for (var attempt = 0; ; attempt++)
        {
            var all = host.Ok(StringResources.GetString117()).GetProperty("certificates").EnumerateArray().ToArray();
            // A missing thumbprint gives a default JsonElement whose ValueKind is Undefined, which
            // the check below rejects.
            listed = wanted.Select(t => all.FirstOrDefault(c => c.GetProperty("thumbprint").GetString() == t)).ToArray();
            if (listed.All(c => c.ValueKind == JsonValueKind.Object)) return host;
            Assert.True(attempt < 30, "cards not listed: " + host.StdErr);
            Thread.Sleep(1000);
        }
    }

    [Fact]
    public void Card_certificates_are_listed_with_the_card_source_and_reader_and_resolve_by_device()
    {
        using var host = HostWithCards(out var listed);
        var readers = new[] { VirtualCards.MTokenReader, VirtualCards.EPassReader, VirtualCards.EPassReader };
        for (var i = 0; i < listed.Length; i++)
        {
            Assert.StartsWith(StringResources.GetString143(), listed[i].GetProperty("source").GetString());
            Assert.Equal(readers[i], listed[i].GetProperty("deviceId").GetString());
            // Resolving by thumbprint and reader must return the same certificate bytes and a
            // source with the same card prefix.
            var info = host.Ok(StringResources.GetString118(),
                new { thumbprint = listed[i].GetProperty("thumbprint").GetString(), deviceId = readers[i] }).GetProperty("certificate");
            Assert.Equal(listed[i].GetProperty("certBase64").GetString(), info.GetProperty("certBase64").GetString());
            Assert.StartsWith(StringResources.GetString143(), info.GetProperty("source").GetString());
        }
    }

    [Theory]
    [InlineData("mtoken-exchange", VirtualCards.MTokenReader, VirtualCards.MTokenPin)]
    [InlineData("epass-signature", VirtualCards.EPassReader, VirtualCards.EPassPin)]
    public void The_card_key_signs_CAdES_and_raw_and_a_wrong_pin_tells_the_tries_left(string name, string reader, string pin)
    {
        using var host = HostWithCards(out _);
        using var cert = cards.Cert(name);

        // One wrong PIN before the right one; the error text must report two tries left.
        Assert.Contains("осталось попыток: 2", host.Fail(StringResources.GetString119(),
            new { thumbprint = cert.Thumbprint, data = Data, pin = "0000", deviceId = reader }));

        // The raw result is checked outside the host: RSA PKCS#1 v1.5 with SHA-256 over the
        // original bytes and the card certificate's public key.
        var raw = host.Ok(StringResources.GetString119(), new { thumbprint = cert.Thumbprint, data = Data, pin, deviceId = reader });
        using var publicKey = cert.GetRSAPublicKey()!;
        Assert.True(publicKey.VerifyData("card data"u8, Convert.FromBase64String(raw.GetProperty("signatureBase64").GetString()!),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        // Verification also builds the signer's chain: the host's user trusts the card certificate as a root.
        TestCerts.TrustAsRoot(host, cert);
        var format = StringResources.GetString128();
        var signature = host.Ok(StringResources.GetString115(),
            new { thumbprint = cert.Thumbprint, data = Data, format, pin, deviceId = reader }).GetProperty("signature").GetString();
        var result = host.Ok(StringResources.GetString123(), new { signature, format });
        Assert.True(result.GetProperty("valid").GetBoolean(), result.ToString());
        Assert.Equal(cert.Subject, result.GetProperty("signerSubject").GetString());
    }

    [Fact]
    public void Payloads_for_card_certificates_decrypt_on_the_card_and_a_signature_only_key_refuses()
    {
        using var host = HostWithCards(out _);
        // One exchange certificate per card; encryption needs only the thumbprint, decryption also
        // the PIN and reader.
        foreach (var (name, reader, pin) in new[]
                 {
                     ("mtoken-exchange", VirtualCards.MTokenReader, VirtualCards.MTokenPin),
                     ("epass-exchange", VirtualCards.EPassReader, VirtualCards.EPassPin),
                 })
        {
            using var cert = cards.Cert(name);
            var cipher = host.Ok(StringResources.GetString120(), new { thumbprint = cert.Thumbprint, data = Data }).GetProperty("cipher").GetString();
            var plain = host.Ok(StringResources.GetString121(), new { thumbprint = cert.Thumbprint, data = cipher, pin, deviceId = reader });
            Assert.Equal(Data, plain.GetProperty("decrypted").GetString());
        }

        using var signOnly = cards.Cert("epass-signature");
        var payload = host.Ok(StringResources.GetString120(), new { thumbprint = signOnly.Thumbprint, data = Data }).GetProperty("cipher").GetString();
        // A wrong PIN: the refusal comes before any login, so no try is spent.
        Assert.Contains("расшифрование им запрещено", host.Fail(StringResources.GetString121(),
            new { thumbprint = signOnly.Thumbprint, data = payload, pin = "0000", deviceId = VirtualCards.EPassReader }));
    }

    [Fact]
    public void A_host_leaves_a_card_that_another_application_shares_as_it_was()
    {
        using var other = new PcscTransport();
        Assert.True(other.Connect(VirtualCards.MTokenReader, out var error), error);
        // Another PC/SC client already holds a connection to the first reader; a host that lists
        // the cards is started and disposed while that connection stays open.
        using (HostWithCards(out _)) { }
        // The earlier connection must still carry a command afterwards, with a response and empty
        // error text.
        Assert.NotNull(other.Transmit([0x00, 0xA4, 0x00, 0x00, 0x02, 0x3F, 0x00], out error));
        Assert.Equal("", error);
    }
}
