// Stand-in for a time-stamp authority: starts the TSA, prints its URL, runs until stdin closes or Ctrl+C.
namespace Stubs.TimeStamp;

public static class Program
{
    public static void Main()
    {
        using var server = TimeStampServer.Start();
        Console.WriteLine(server.Url);
        Console.Out.Flush();
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        new Thread(() => { try { while (Console.In.ReadLine() is not null) { } } catch { } stop.Set(); }) { IsBackground = true }.Start();
        stop.Wait();
    }
}
