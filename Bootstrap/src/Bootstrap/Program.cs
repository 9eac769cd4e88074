/*
 * Builds a console logger factory, composes the request handler from its certificate, token, card,
 * crypto and license services, and hands it to the native messaging host, which runs until its
 * input ends.
 */
using System.Text.Json;
using Solvodor.Crypto.Core;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography.X509Certificates;
using Solvodor.Crypto.NativeHost.Protocol;
using Microsoft.Extensions.Logging.Console;
namespace Bootstrap;

/// <summary>
/// Entry point del native host.
/// </summary>
internal class Program
{
    /// <summary>
    /// Because the stderr threshold is Trace, every emitted log entry goes to stderr, while
    /// SetMinimumLevel(Debug) still drops Trace entries.
    /// </summary>
    static async Task Main(string[] args)
    {
        // Logger verso stderr (mai stdout — è il canale di protocollo)
        using var loggerFactory = LoggerFactory.Create(b =>
            b.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace)
             .SetMinimumLevel(LogLevel.Debug));

        var licenseManager = new LicenseManager(loggerFactory.CreateLogger<LicenseManager>());

        var host = new NativeMessagingHost(
            new CryptoRequestHandler(
                new CertificateService(loggerFactory.CreateLogger<CertificateService>()),
                new TokenCertificateStore(loggerFactory.CreateLogger<TokenCertificateStore>()),
                new CardCertificateLocator(loggerFactory.CreateLogger<CardCertificateLocator>()),
                new CryptoService(),
                licenseManager,
                loggerFactory.CreateLogger<CryptoRequestHandler>()),
            loggerFactory.CreateLogger<NativeMessagingHost>());

        // Awaiting RunAsync keeps the process alive until stdin closes; the logger factory is
        // disposed only after it returns.
        await host.RunAsync();
    }
}
