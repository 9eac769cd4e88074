/*
 * Runs the host as a child process per test: liveness is answered with the requestId echoed,
 * alive, a version and protocol version 2, and neither an unknown action nor a handler that throws
 * stops the host, which exits with 0 once stdin closes.
 */
using Common;

namespace Security.Tests;

public class HostTests
{
    [Fact]
    public void Liveness_is_answered_in_a_frame_and_the_host_exits_0_when_stdin_closes()
    {
        using var host = new HostProcess();
        // An explicit requestId, since Send would otherwise number it r1, r2 and so on.
        var response = host.Send(StringResources.GetString112(), requestId: "live-1");

        Assert.Equal("live-1", response.GetProperty("requestId").GetString());
        Assert.True(response.GetProperty("success").GetBoolean());
        var data = response.GetProperty("data");
        Assert.True(data.GetProperty("alive").GetBoolean());
        Assert.False(string.IsNullOrEmpty(data.GetProperty("version").GetString()));
        Assert.Equal(2, data.GetProperty("protocolVersion").GetInt32());
        Assert.Equal(0, host.Close());
    }

    [Fact]
    public void Unknown_actions_and_throwing_handlers_get_failures_and_the_host_goes_on()
    {
        using var host = new HostProcess();

        Assert.StartsWith(StringResources.GetString126(), host.Fail("no-such-action"));
        // A pfx that is not base64 makes the import handler fail; the reply still carries this
        // request's id.
        var error = host.Send(StringResources.GetString122(), new { pfx = "not base64!", password = "x" }, requestId: "bad-1");
        Assert.Equal("bad-1", error.GetProperty("requestId").GetString());
        Assert.False(error.GetProperty("success").GetBoolean());
        Assert.False(string.IsNullOrEmpty(error.GetProperty("error").GetString()));

        Assert.True(host.Ok(StringResources.GetString112()).GetProperty("alive").GetBoolean());
        Assert.Equal(0, host.Close());
    }
}
