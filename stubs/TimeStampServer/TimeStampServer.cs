// Stand-in for a time-stamp authority: a minimal RFC 3161 TSA answering application/timestamp-query POSTs on 127.0.0.1.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace Stubs.TimeStamp;

public sealed class TimeStampServer : IDisposable
{
    public const string PolicyOid = "1.2.3.4.1";
    private const int MaxBody = 1 << 20;

    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _cts = new();
    private readonly TimeStampTokenGenerator _tokenGen;
    private readonly object _genLock = new();
    private long _serial;

    public string Url { get; }
    public X509Certificate Certificate { get; }

    private TimeStampServer()
    {
        var random = new SecureRandom();
        var kpg = new RsaKeyPairGenerator();
        kpg.Init(new KeyGenerationParameters(random, 2048));
        var keys = kpg.GenerateKeyPair();
        Certificate = MakeCertificate(keys, random);

        _tokenGen = new TimeStampTokenGenerator(keys.Private, Certificate, TspAlgorithms.Sha256, PolicyOid);
        _tokenGen.SetCertificates(CollectionUtilities.CreateStore(new[] { Certificate }));

        _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";
        _ = AcceptLoopAsync();
    }

    public static TimeStampServer Start() => new();

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
    }

    // Self-signed TSA certificate; RFC 3161 §2.3 wants a sole, critical id-kp-timeStamping EKU.
    private static X509Certificate MakeCertificate(AsymmetricCipherKeyPair keys, SecureRandom random)
    {
        var name = new X509Name("CN=Test Time-Stamp Authority, O=Test TSA");
        var gen = new X509V3CertificateGenerator();
        gen.SetSerialNumber(BigInteger.ProbablePrime(64, random));
        gen.SetIssuerDN(name);
        gen.SetSubjectDN(name);
        gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
        gen.SetPublicKey(keys.Public);
        gen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
        gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
        return gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private, random));
    }

    // DER TimeStampResp for a DER TimeStampReq; an unparsable request gets rejection/badDataFormat.
    public byte[] Answer(byte[] query)
    {
        lock (_genLock)
        {
            // A fresh response generator per reply: it keeps status strings between calls.
            var respGen = new TimeStampResponseGenerator(_tokenGen, TspAlgorithms.Allowed);
            TimeStampRequest request;
            try { request = new TimeStampRequest(query); }
            catch (Exception)
            {
                return respGen.GenerateFailResponse(PkiStatus.Rejection, PkiFailureInfo.BadDataFormat,
                    "request is not a valid TimeStampReq").GetEncoded();
            }
            return respGen.Generate(request, BigInteger.ValueOf(++_serial), DateTime.UtcNow).GetEncoded();
        }
    }

    private async Task AcceptLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_cts.Token); }
            catch (Exception) { return; }
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    // One request per connection: read the head and a Content-Length body, answer, close.
    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        try
        {
            var stream = client.GetStream();
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
            timeout.CancelAfter(TimeSpan.FromSeconds(30));
            var buf = new List<byte>();
            var chunk = new byte[8192];
            int headEnd;
            while ((headEnd = IndexOfHeadEnd(buf)) < 0)
            {
                int n = await stream.ReadAsync(chunk, timeout.Token);
                if (n == 0 || buf.Count > 64 * 1024) return;
                buf.AddRange(chunk.AsSpan(0, n));
            }
            var lines = Encoding.ASCII.GetString(buf.GetRange(0, headEnd).ToArray()).Split("\r\n");
            var method = lines[0].Split(' ')[0];
            var headers = lines.Skip(1).Select(l => l.Split(':', 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);

            if (method != "POST") { await ReplyAsync(stream, "405 Method Not Allowed", "text/plain", "POST only"u8.ToArray()); return; }
            if (!headers.TryGetValue("Content-Type", out var ctype)
                || !ctype.Split(';')[0].Trim().Equals("application/timestamp-query", StringComparison.OrdinalIgnoreCase))
            { await ReplyAsync(stream, "415 Unsupported Media Type", "text/plain", "application/timestamp-query expected"u8.ToArray()); return; }
            if (!headers.TryGetValue("Content-Length", out var lenText) || !int.TryParse(lenText, out var len) || len < 0 || len > MaxBody)
            { await ReplyAsync(stream, "411 Length Required", "text/plain", "Content-Length required"u8.ToArray()); return; }

            if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                await stream.WriteAsync("HTTP/1.1 100 Continue\r\n\r\n"u8.ToArray(), timeout.Token);
            var body = new List<byte>(buf.Skip(headEnd + 4));
            while (body.Count < len)
            {
                int n = await stream.ReadAsync(chunk, timeout.Token);
                if (n == 0) return;
                body.AddRange(chunk.AsSpan(0, n));
            }
            await ReplyAsync(stream, "200 OK", "application/timestamp-reply", Answer(body.GetRange(0, len).ToArray()));
        }
        catch (Exception e) when (e is IOException or OperationCanceledException or SocketException) { }
    }

    private static int IndexOfHeadEnd(List<byte> b)
    {
        for (int i = 0; i + 3 < b.Count; i++)
            if (b[i] == '\r' && b[i + 1] == '\n' && b[i + 2] == '\r' && b[i + 3] == '\n') return i;
        return -1;
    }

    private static async Task ReplyAsync(NetworkStream stream, string status, string type, byte[] body)
    {
        var head = $"HTTP/1.1 {status}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
        await stream.WriteAsync(body);
    }
}
