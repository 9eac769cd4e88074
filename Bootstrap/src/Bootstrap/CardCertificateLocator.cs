/*
 * Finds certificates held on smart cards reached over PC/SC and wraps a matching card key as an
 * RSA object. ListCertificates, FindCertificate and OpenRsaKey each pass a callback to Enumerate.
 * Enumerate walks every reader, connects the card type chosen by its ATR and feeds each
 * certificate to the callback until one returns true. OpenRsaKey returns a TokenRsa that keeps
 * only the reader name, key id, PIN and key size, and reconnects to the card for every sign or
 * decrypt. The static ReaderLock is shared by the scan and by TokenRsa, so scans and key
 * operations run one at a time; it is not reentrant, so a scan callback must not call into a
 * TokenRsa.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Solvodor.Crypto.NativeHost.Protocol;
using Solvodor.Token.Cards;
using Solvodor.Token.Cards.Pcsc;
using Microsoft.Extensions.Logging;

namespace Bootstrap;

/// <summary>
/// Locates a card certificate across present cards without ever asking a user to choose a
/// device, and opens a card-backed RSA key for it.
/// </summary>
public sealed class CardCertificateLocator
{
    // Serializes card access so only one smart card operation hits the reader at a time.
    private static readonly SemaphoreSlim ReaderLock = new(1, 1);

    private readonly ILogger<CardCertificateLocator> _logger;

    public CardCertificateLocator(ILogger<CardCertificateLocator> logger) => _logger = logger;

    /// <summary>Enumerates all certificates on present cards (no login required).</summary>
    public List<CertificateDto> ListCertificates()
    {
        var found = new List<CertificateDto>();
        // Returning false keeps the scan going, so every certificate on every readable card is
        // collected; a reader that fails simply adds nothing.
        Enumerate((reader, name, cert) =>
        {
            // The loaded certificate is disposed as soon as the callback returns, after its DTO is
            // built; the device label is GetString143 followed by the card name.
            using var x509 = X509CertificateLoader.LoadCertificate(cert.Der);
            found.Add(CertificateService.ToDto(x509, StringResources.GetString143() + name, true, reader));
            return false;
        });
        return found;
    }

    /// <summary>Finds and returns the actual cert instance if it is currently present on any card (no login).</summary>
    public (X509Certificate2 Cert, string Device)? FindCertificate(string thumbprint, string? deviceId = null)
    {
        (X509Certificate2 Cert, string Device)? result = null;
        Enumerate((reader, name, cert) =>
        {
            // The first certificate whose thumbprint matches, ignoring case, wins; returning true
            // stops the whole scan, including any remaining readers.
            if (!string.Equals(cert.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase)) return false;
            // With a deviceId, only a reader whose name equals it, ignoring case, can match; the
            // same thumbprint on another reader is passed over and the scan continues.
            if (deviceId is not null &&
                !string.Equals(reader, deviceId, StringComparison.OrdinalIgnoreCase)) return false;
            // LoadCertificate creates a new instance, which the caller owns and must dispose.
            result = (X509CertificateLoader.LoadCertificate(cert.Der), StringResources.GetString143() + name);
            return true;
        });
        return result;
    }

    /// <summary>
    /// Finds the certificate on a present card and returns its card-backed RSA key, or
    /// <see langword="null"/> when it is not present.
    /// </summary>
    public KeyMaterialHolder? OpenRsaKey(string thumbprint, string? pin, string? deviceId = null)
    {
        // These are captured by the callback below. They stay unset when listing readers failed or
        // when no reader, card or certificate matched.
        string? matchedDevice = null;
        int matchedKeyId = 0;
        X509Certificate2? matchedCert = null;
        Enumerate((reader, _, cert) =>
        {
            if (!string.Equals(cert.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase)) return false;
            if (deviceId is not null &&
                !string.Equals(reader, deviceId, StringComparison.OrdinalIgnoreCase)) return false;
            matchedDevice = reader;
            matchedKeyId = cert.KeyId;
            matchedCert = X509CertificateLoader.LoadCertificate(cert.Der);
            return true;
        });

        if (matchedCert is null || matchedDevice is null)
        {
            return null;
        }

        // This is the fallback when the certificate has no RSA public key. Otherwise the
        // certificate's key size is used, so a 3072-bit key reports 3072.
        var keySize = 2048;
        using (var publicKey = matchedCert.GetRSAPublicKey())
        {
            if (publicKey is not null) keySize = publicKey.KeySize;
        }
        // A null PIN is replaced by GetString54, so TokenRsa always holds a non-null string.
        var rsa = new TokenRsa(matchedDevice, matchedKeyId, pin ?? StringResources.GetString54(), keySize, _logger);
        // The flag is true only for a non-empty PIN. The TokenRsa is also handed to the holder in
        // its list of disposables.
        return new KeyMaterialHolder(matchedCert, rsa, !string.IsNullOrEmpty(pin), new IDisposable[] { rsa });
    }

    // Enumerates every card certificate across PC/SC readers. A card-level failure is skipped;
    // a scan stops early once the callback returns true.
    private void Enumerate(Func<string, string, CardCertificate, bool> onCertificate)
    {
        string[] readers;
        try
        {
            // Reader names are copied before ReaderLock is taken. If listing throws, the failure
            // is logged and no callback runs, so callers get an empty list or null.
            readers = [.. PcscTransport.ListReaders()];
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, StringResources.GetString59());
            return;
        }

        // The lock is held for the whole scan, including every callback; the early return below
        // still releases it through finally.
        ReaderLock.Wait();
        try
        {
            foreach (var reader in readers)
            {
                try
                {
                    // Each reader gets a fresh transport, disposed at the end of its iteration,
                    // whether by continue, return or exception.
                    using var transport = new PcscTransport();
                    if (!transport.Connect(reader, out var error))
                    {
                        _logger.LogDebug(StringResources.GetString60(), reader, error);
                        continue;
                    }

                    // The card driver is picked from the answer-to-reset; null means the card type
                    // is unknown, and the reader is skipped.
                    var card = TokenCards.ForAtr(transport.Atr, transport, LogCardMessage);
                    if (card is null)
                    {
                        _logger.LogDebug(StringResources.GetString61(), reader);
                        continue;
                    }

                    if (!card.Connect(out var cardError))
                    {
                        _logger.LogDebug(StringResources.GetString62(), reader, cardError);
                        continue;
                    }

                    foreach (var cert in card.ListCertificates())
                    {
                        // True from the callback ends the scan at once, leaving later certificates
                        // and readers unvisited.
                        if (onCertificate(reader, card.Name, cert)) return;
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one reader is logged and the loop moves on, so a single bad
                    // card never ends the scan.
                    _logger.LogDebug(ex, StringResources.GetString63(), reader);
                }
            }
        }
        finally
        {
            ReaderLock.Release();
        }
    }

    private void LogCardMessage(string message) =>
        _logger.LogDebug(StringResources.GetString64(), message);

    /// <summary>
    /// An RSA object whose private operations run on the card. It holds no key material, only what
    /// is needed to reach the key again.
    /// </summary>
    private sealed class TokenRsa : RSA
    {
        private readonly string _deviceId;
        private readonly int _keyId;
        private readonly string _pin;
        private readonly int _keySize;
        private readonly ILogger _logger;

        public TokenRsa(string deviceId, int keyId, string pin, int keySize, ILogger logger)
        {
            _deviceId = deviceId;
            _keyId = keyId;
            _pin = pin;
            _keySize = keySize;
            _logger = logger;
        }

        public TokenRsa()
            : this(StringResources.GetString54(), 0, StringResources.GetString54(), 2048, null!)
        {
        }

        /// <summary>
        /// Reports the size taken from the certificate, since no key material is held here.
        /// </summary>
        public override int KeySize => _keySize;

        /// <summary>
        /// Only PKCS#1 v1.5 signatures are accepted. The card receives the hash, the algorithm name
        /// (GetString146 when the name is null), the PIN and the key id.
        /// </summary>
        public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            if (padding != RSASignaturePadding.Pkcs1)
            {
                throw new CryptographicException(StringResources.GetString138());
            }
            return WithTransportCard(card =>
                card.Sign(hash, hashAlgorithm.Name ?? StringResources.GetString146(), _pin, _keyId));
        }

        public override byte[] Decrypt(byte[] data, RSAEncryptionPadding padding)
        {
            // OAEP with SHA-256 and PKCS#1 v1.5 are mapped to the card's padding names; any other
            // padding throws before the card is touched.
            var paddingName = padding == RSAEncryptionPadding.OaepSHA256
                ? StringResources.GetString139()
                : padding == RSAEncryptionPadding.Pkcs1
                    ? StringResources.GetString140()
                    : throw new CryptographicException(StringResources.GetString141());

            return WithTransportCard(card => card.Decrypt(data, paddingName, _pin, _keyId));
        }

        /// <summary>
        /// Repeats Enumerate's connect path for the stored reader, under ReaderLock. It connects
        /// the transport, picks the card by ATR, opens the card and then runs the action. A failure
        /// at any step throws CryptographicException.
        /// </summary>
        private T WithTransportCard<T>(Func<ITokenCard, T> action)
        {
            ReaderLock.Wait();
            try
            {
                using var transport = new PcscTransport();
                if (!transport.Connect(_deviceId, out var error))
                {
                    throw new CryptographicException(StringResources.GetString57() + error);
                }

                var card = TokenCards.ForAtr(transport.Atr, transport,
                        message => _logger.LogDebug(StringResources.GetString64(), message))
                    ?? throw new CryptographicException(StringResources.GetString142());
                if (!card.Connect(out var cardError))
                {
                    throw new CryptographicException(cardError);
                }
                return action(card);
            }
            finally
            {
                ReaderLock.Release();
            }
        }

        /// <summary>
        /// The private key stays on the card, so neither export nor import is supported.
        /// </summary>
        public override RSAParameters ExportParameters(bool includePrivateParameters) =>
            throw new NotSupportedException(StringResources.GetString86());

        public override void ImportParameters(RSAParameters parameters) =>
            throw new NotSupportedException();
    }
}
