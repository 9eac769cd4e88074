using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Solvodor.Crypto.NativeHost.Protocol;
using Microsoft.Extensions.Logging;

namespace Bootstrap;

/// <summary>
/// Service for listing and managing X.509 certificates from the system certificate stores.
/// </summary>
public sealed class CertificateService
{
    /// <summary>
    /// Windows searches five stores, and other platforms search only the current user's personal
    /// store. The order matters because ListCertificates and FindCertificateWithStore both take the
    /// first store that holds a thumbprint.
    /// </summary>
    private static readonly (StoreName Name, StoreLocation Location)[] KnownStores = OperatingSystem.IsWindows()
        ? new[]
        {
            (StoreName.My, StoreLocation.CurrentUser),
            (StoreName.My, StoreLocation.LocalMachine),
            (StoreName.TrustedPeople, StoreLocation.CurrentUser),
            (StoreName.CertificateAuthority, StoreLocation.CurrentUser),
            (StoreName.Root, StoreLocation.CurrentUser),
        }
        : new[]
        {
            (StoreName.My, StoreLocation.CurrentUser),
        };

    private readonly ILogger<CertificateService> _logger;

    public CertificateService(ILogger<CertificateService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Lists certificates from all known certificate stores, skipping duplicates by thumbprint
    /// and stores that are not accessible.
    /// </summary>
    public List<CertificateDto> ListCertificates()
    {
        var results = new Dictionary<string, CertificateDto>();

        foreach (var (name, location) in KnownStores)
        {
            try
            {
                // OpenExistingOnly makes a missing store throw instead of being created. The catch
                // below then skips that store.
                using var store = new X509Store(name, location, OpenFlags.OpenExistingOnly);
                foreach (var cert in store.Certificates)
                {
                    var thumb = cert.Thumbprint;
                    // The first store in KnownStores wins, so a certificate present in both My
                    // stores is reported as CurrentUser.
                    if (results.ContainsKey(thumb))
                    {
                        // Each certificate from store.Certificates is disposed, including
                        // duplicates, because only the DTO is kept.
                        cert.Dispose();
                        continue;
                    }
                    results[thumb] = ToDto(cert, $"{location}/{name}");
                    cert.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Logged at debug level only. An inaccessible store is normal, and the listing
                // continues with the remaining stores.
                _logger.LogDebug(ex, "Store {Name}/{Location} not accessible", name, location);
            }
        }

        // Sorting is by the Subject string, so the output order does not depend on store order or
        // duplicates.
        return results.Values.OrderBy(c => c.Subject).ToList();
    }

    /// <summary>
    /// Returns a certificate by thumbprint, searching all known stores.
    /// </summary>
    public X509Certificate2 FindCertificate(string thumbprint)
        => FindCertificateWithStore(thumbprint).Certificate;

    /// <summary>
    /// Returns a certificate by thumbprint along with the name of the store it was found in.
    /// Searches all known stores.
    /// </summary>
    public (X509Certificate2 Certificate, string StoreName) FindCertificateWithStore(string thumbprint)
    {
        foreach (var (name, location) in KnownStores)
        {
            try
            {
                using var store = new X509Store(name, location, OpenFlags.OpenExistingOnly);
                // The false argument returns certificates whether or not their chain is valid, so
                // expired or untrusted certificates can be found.
                var all = store.Certificates;
                var found = all.Find(X509FindType.FindByThumbprint, thumbprint, false);
                // Find returns copies: the store's certificates and any further matches are
                // disposed here.
                foreach (var cert in all.Concat(found.Skip(1))) cert.Dispose();
                if (found.Count > 0)
                {
                    // Only the first match is returned. The caller owns the returned certificate,
                    // and nothing here disposes it.
                    return (found[0], $"{location}/{name}");
                }
            }
            catch
            {
                // Store not accessible, continue to next
            }
        }

        // The same exception is raised whether the thumbprint is absent or every store failed to
        // open.
        throw new CryptographicException("Certificate with thumbprint not found in any store: " + thumbprint);
    }

    /// <summary>
    /// Imports a PFX/PKCS#12 certificate from raw bytes into the CurrentUser\My store.
    /// </summary>
    public CertificateDto ImportPfx(byte[] pfxBytes, string password)
    {
        // PersistKeySet keeps the private key after the loaded certificate is disposed. UserKeySet
        // puts the key in the user's key store rather than the machine's.
        var flags = X509KeyStorageFlags.PersistKeySet
                  | (OperatingSystem.IsWindows() ? X509KeyStorageFlags.UserKeySet : 0);

        // X509CertificateLoader is the modern (non-obsolete) replacement for new X509Certificate2(bytes, password, flags)
        using var cert = X509CertificateLoader.LoadPkcs12(pfxBytes, password, flags);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
        // Adding a certificate that is already in the store does not throw, so a repeated import
        // still succeeds.
        store.Add(cert);

        _logger.LogInformation("Imported certificate: {Subject}", cert.Subject);
        // The DTO is built before the using scope disposes cert.
        return ToDto(cert, "CurrentUser\\My");
    }

    /// <summary>
    /// Converts an <see cref="X509Certificate2"/> to a transport DTO.
    ///
    /// Extension fields used for QES support:
    ///  - <c>KeyUsage</c>         — populated from the X509KeyUsageExtension bit flags
    ///  - <c>ExtendedKeyUsage</c> — populated from the X509EnhancedKeyUsageExtension OID list
    ///  - <c>ExtensionOids</c>    — ALL extension OIDs including unknown ones, so callers
    ///                              can detect QcStatements (1.3.6.1.5.5.7.1.3)
    ///  - <c>Source</c>           — origin label written by each caller
    ///  - <c>DeviceId</c>         — set for smart-card certs via <paramref name="deviceId"/>
    /// </summary>
    /// <param name="cert">Certificate to convert.</param>
    /// <param name="source">Origin label supplied by the caller.</param>
    /// <param name="hasPrivateKey">Override for <c>HasPrivateKey</c>. When null (default),
    /// reads the value from the certificate itself.</param>
    /// <param name="deviceId">Identifies which device holds the private key.</param>
    public static CertificateDto ToDto(
        X509Certificate2 cert, string source, bool? hasPrivateKey = null, string? deviceId = null)
    {
        var keyUsageList  = new List<string>();
        var extKeyUsageList = new List<string>();
        var extensionOidsList = new List<string>();
        string? subjectAltName = null;

        // One pass collects key usage, EKU OIDs and every extension OID. Extensions without an OID
        // value are left out of ExtensionOids.
        foreach (var ext in cert.Extensions)
        {
            switch (ext)
            {
                case X509KeyUsageExtension ku:
                    // Each set flag adds one name, so a value of DigitalSignature | NonRepudiation
                    // produces ["DigitalSignature", "NonRepudiation"].
                    if (ku.KeyUsages.HasFlag(X509KeyUsageFlags.DigitalSignature)) keyUsageList.Add("DigitalSignature");
                    if (ku.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation))   keyUsageList.Add("NonRepudiation");
                    if (ku.KeyUsages.HasFlag(X509KeyUsageFlags.KeyEncipherment))  keyUsageList.Add("KeyEncipherment");
                    if (ku.KeyUsages.HasFlag(X509KeyUsageFlags.DataEncipherment)) keyUsageList.Add("DataEncipherment");
                    if (ku.KeyUsages.HasFlag(X509KeyUsageFlags.KeyAgreement))     keyUsageList.Add("KeyAgreement");
                    if (ku.KeyUsages.HasFlag(X509KeyUsageFlags.KeyCertSign))      keyUsageList.Add("KeyCertSign");
                    if (ku.KeyUsages.HasFlag(X509KeyUsageFlags.CrlSign))          keyUsageList.Add("CrlSign");
                    break;

                case X509EnhancedKeyUsageExtension eku:
                    foreach (var oid in eku.EnhancedKeyUsages)
                        if (oid.Value is not null) extKeyUsageList.Add(oid.Value);
                    break;
            }

            // Collect every extension OID for QcStatements (1.3.6.1.5.5.7.1.3) detection
            if (ext.Oid?.Value is not null)
                extensionOidsList.Add(ext.Oid.Value);
        }

        // Format Subject Alternative Name if present
        const string sanOid = "2.5.29.17";
        // This returns null when the certificate has no SAN extension, and SubjectAltName then
        // stays null.
        var sanExt = cert.Extensions[sanOid];
        if (sanExt is not null)
            subjectAltName = sanExt.Format(false);

        // Determine the actual key algorithm and size from the cert's public key
        var (keyAlgorithm, keySize) = GetKeyInfo(cert);

        // Dates are converted to UTC in round-trip "o" format, for example
        // "2025-01-31T00:00:00.0000000Z".
        return new CertificateDto
        {
            Thumbprint         = cert.Thumbprint,
            Subject            = cert.Subject,
            Issuer             = cert.Issuer,
            SerialNumber       = cert.SerialNumber,
            ValidFrom          = cert.NotBefore.ToUniversalTime().ToString("o"),
            ValidTo            = cert.NotAfter.ToUniversalTime().ToString("o"),
            HasPrivateKey      = hasPrivateKey ?? cert.HasPrivateKey,
            KeyUsage           = keyUsageList.ToArray(),
            ExtendedKeyUsage   = extKeyUsageList.ToArray(),
            ExtensionOids      = extensionOidsList.ToArray(),
            Source             = source,
            DeviceId           = deviceId,
            SubjectAltName     = subjectAltName,
            KeyAlgorithm       = keyAlgorithm,
            KeySize            = keySize,
            CertBase64         = Convert.ToBase64String(cert.RawData),
        };
    }

    /// <summary>
    /// Detects whether the public key is RSA or ECDSA and returns the algorithm name and key size.
    /// </summary>
    private static (string Algorithm, int Size) GetKeyInfo(X509Certificate2 cert)
    {
        // Try RSA first
        try
        {
            // Returns null rather than throwing for a non-RSA key. The catch also covers keys that
            // fail to decode.
            using var rsa = cert.GetRSAPublicKey();
            if (rsa is not null)
                return ("RSA", rsa.KeySize);
        }
        catch { /* not RSA */ }

        // Try ECDSA
        try
        {
            // KeySize is the curve size, so a P-256 key gives 256.
            using var ecdsa = cert.GetECDsaPublicKey();
            if (ecdsa is not null)
                return ("ECDSA", ecdsa.KeySize);
        }
        catch { /* not ECDSA */ }

        // Fallback: read OID from cert
        return (cert.PublicKey.Oid.FriendlyName ?? "Unknown", 0);
    }
}
