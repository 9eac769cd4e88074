using System.Buffers.Binary;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Bootstrap;
using Common;

namespace Security.Tests;

/// <summary>
/// Starts the built host as its own process, with a temporary HOME, and talks to it in
/// native-messaging frames.
/// </summary>
internal sealed class HostProcess : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _stderr = new();
    private int _next;

    public string Home { get; }

    /// <summary>An origin the licence gate lets through: a browser-extension prefix.</summary>
    public static string ExtensionOrigin => StringResources.GetString34() + "tests/";

    public HostProcess(IDictionary<string, string>? environment = null, string? home = null)
    {
        Home = home ?? Directory.CreateTempSubdirectory("host-home").FullName;
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        psi.ArgumentList.Add("exec");
        psi.ArgumentList.Add(typeof(CryptoRequestHandler).Assembly.Location);
        psi.Environment["HOME"] = Home;
        psi.Environment.Remove("XDG_DATA_HOME");
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
            psi.Environment[key] = value;
        _process = Process.Start(psi)!;
        _process.ErrorDataReceived += (_, e) => { lock (_stderr) _stderr.AppendLine(e.Data); };
        _process.BeginErrorReadLine();
    }

    /// <summary>Sends one request frame and returns the response frame's root.</summary>
    public JsonElement Send(string action, object? parameters = null, string? origin = null, string? requestId = null)
    {
        var request = new Dictionary<string, object?>
        {
            ["requestId"] = requestId ?? $"r{++_next}", ["action"] = action,
            ["params"] = parameters, ["_senderOrigin"] = origin ?? ExtensionOrigin,
        };
        var json = JsonSerializer.SerializeToUtf8Bytes(request);
        var header = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(header, json.Length);
        var stdin = _process.StandardInput.BaseStream;
        stdin.Write(header);
        stdin.Write(json);
        stdin.Flush();

        var stdout = _process.StandardOutput.BaseStream;
        var read = Task.Run(() =>
        {
            stdout.ReadExactly(header);
            var frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            stdout.ReadExactly(frame);
            return frame;
        });
        if (!read.Wait(TimeSpan.FromSeconds(120)))
            throw new TimeoutException("No answer\n" + StdErr);
        return JsonDocument.Parse(read.Result).RootElement.Clone();
    }

    /// <summary>Sends a request that must succeed and returns its data.</summary>
    public JsonElement Ok(string action, object? parameters = null, string? origin = null)
    {
        var response = Send(action, parameters, origin);
        Assert.True(response.GetProperty("success").GetBoolean(), response.ToString() + "\n" + StdErr);
        return response.GetProperty("data");
    }

    /// <summary>Sends a request that must fail and returns its error text.</summary>
    public string Fail(string action, object? parameters = null, string? origin = null)
    {
        var response = Send(action, parameters, origin);
        Assert.False(response.GetProperty("success").GetBoolean(), response.ToString());
        return response.GetProperty("error").GetString()!;
    }

    public string StdErr { get { lock (_stderr) return _stderr.ToString(); } }

    /// <summary>Closes stdin and returns the exit code.</summary>
    public int Close()
    {
        _process.StandardInput.Close();
        if (!_process.WaitForExit(30_000)) _process.Kill(true);
        _process.WaitForExit();
        return _process.ExitCode;
    }

    public void Dispose()
    {
        if (!_process.HasExited) Close();
        _process.Dispose();
    }
}

/// <summary>Certificates the tests make for themselves.</summary>
internal static class TestCerts
{
    public const string Password = "test-pass";

    /// <summary>A self-signed RSA-2048 certificate with its private key.</summary>
    public static X509Certificate2 Create(string subject = "CN=Test Signer, O=Tests")
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.KeyEncipherment, false));
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    public static string PfxBase64(X509Certificate2 cert) =>
        Convert.ToBase64String(cert.Export(X509ContentType.Pfx, Password));

    /// <summary>
    /// Trusts the certificate as a root of the host's user (CurrentUser/Root, beside My): CMS, XML
    /// and PDF verification also check the signer's chain. A running host reads the roots once.
    /// </summary>
    public static void TrustAsRoot(HostProcess host, X509Certificate2 cert)
    {
        var root = Directory.CreateDirectory(Path.Combine(host.Home, ".dotnet", "corefx", "cryptography", "x509stores", "root"));
        using var publicOnly = X509CertificateLoader.LoadCertificate(cert.RawData);
        File.WriteAllBytes(Path.Combine(root.FullName, cert.Thumbprint + ".pfx"), publicOnly.Export(X509ContentType.Pkcs12));
    }

    /// <summary>Imports a fresh certificate into the host's store and returns it.</summary>
    public static X509Certificate2 Import(HostProcess host, string subject = "CN=Test Signer, O=Tests")
    {
        var cert = Create(subject);
        host.Ok(StringResources.GetString122(), new { pfx = PfxBase64(cert), password = Password });
        return cert;
    }
}
