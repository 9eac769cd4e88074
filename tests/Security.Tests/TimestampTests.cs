using System.Text;
using System.Text.Json;
using Common;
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
            var signature = host.Ok(StringResources.GetString115(),
                new { thumbprint = cert.Thumbprint, data, format, tspUrl = tsa.Url }).GetProperty("signature").GetString();
            var result = host.Ok(StringResources.GetString123(), new { signature, format });
            Assert.True(result.GetProperty("valid").GetBoolean(), format + ": " + result);
            Assert.True(result.GetProperty("hasTimestamp").GetBoolean(), format);
            Assert.False(string.IsNullOrEmpty(result.GetProperty("tspTime").GetString()));
            Assert.False(string.IsNullOrEmpty(result.GetProperty("tspSerial").GetString()));
            Assert.Contains("Test Time-Stamp Authority", result.GetProperty("tspIssuer").GetString());
            Assert.Equal(TimeStampServer.PolicyOid, result.GetProperty("tspPolicyOid").GetString());
        }
    }

    [Fact]
    public void CAdES_T_without_a_url_and_PAdES_T_against_a_dead_url_answer_the_codes_errors()
    {
        using var host = new HostProcess();
        var cert = TestCerts.Import(host);

        Assert.Equal("Для CAdES-T нужен URL TSP-сервера", host.Fail(StringResources.GetString115(),
            new { thumbprint = cert.Thumbprint, data = "AAEC", format = StringResources.GetString127() }));

        var deadUrl = "http://127.0.0.1:9/tsp";
        var error = host.Fail(StringResources.GetString115(), new
        {
            thumbprint = cert.Thumbprint, data = PadesTests.MakePdf(), format = StringResources.GetString52(), tspUrl = deadUrl,
        });
        Assert.Contains(deadUrl, error);
    }
}
