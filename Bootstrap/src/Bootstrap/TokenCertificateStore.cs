/*
 * Loads PKCS#11 provider libraries through Pkcs11Interop to list tokens and X.509 certificates, to
 * find a certificate by thumbprint, to open a signing key or to sign data directly on a token.
 * Each public method loads a library, walks the slots that have a token present, opens a session
 * and searches it for objects by class and certificate type. FindCertificate and FindPrivateKey
 * link a certificate to its private key through CKA_ID, and fall back to the token's only RSA
 * private key when that link is missing. OpenSigningKeyWithPin hands the loaded library and the
 * logged-in session to the returned KeyMaterialHolder so they stay open for later signing, while
 * the other methods dispose both before returning. Cross-provider searches take their library list
 * from NativeLibraryManifest, and logouts go through CloseSession, which only logs failures.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Microsoft.Extensions.Logging;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Solvodor.Crypto.NativeHost.Protocol;
//  ReSharper disable InconsistentNaming
namespace Bootstrap;

// PKCS#11 access to token slots, certificates and private keys.
public sealed class TokenCertificateStore(ILogger<TokenCertificateStore> logger)
{
    /// <summary>
    /// Static, so every instance and call shares one set of Pkcs11Interop factories.
    /// </summary>
    private static readonly Pkcs11InteropFactories Pkcs11Factories = new();

    // Pkcs11Interop imports dlopen from "libdl"; glibc 2.34 and later ship only libdl.so.2.
    static TokenCertificateStore() => NativeLibrary.SetDllImportResolver(typeof(IPkcs11Library).Assembly,
        (name, _, _) => name == "libdl" && OperatingSystem.IsLinux() ? NativeLibrary.Load("libdl.so.2") : IntPtr.Zero);

    /// <summary>
    /// OpenSigningKeyWithPin throws this when no token of a library holds the certificate, and
    /// OpenSigningKeyByThumbprint catches it to move on to the next library.
    /// </summary>
    private sealed class PrivateKeyNotFoundException(string thumbprint)
        : Exception(string.Concat(StringResources.GetString144(), thumbprint, StringResources.GetString145()));

    /// <summary>
    /// Lists the tokens present in the slots of a PKCS#11 provider.
    /// </summary>
    public List<TokenInfoDto> ListTokens(string providerPath)
    {
        // A slot that fails to read is skipped, so the list can hold fewer entries than there are
        // tokens, and it can be empty.
        List<TokenInfoDto> result = [];
        // A failure to load the provider or to list its slots is logged and rethrown as
        // InvalidOperationException, which wraps the original exception and appends its message.
        try
        {
            using IPkcs11Library lib = Pkcs11Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Pkcs11Factories, providerPath, AppType.MultiThreaded);
            // WithTokenPresent leaves out readers that have no token inserted.
            foreach (ISlot slot in lib.GetSlotList(SlotsType.WithTokenPresent))
            {
                try
                {
                    ITokenInfo info = slot.GetTokenInfo();
                    // PKCS#11 token info fields are fixed-length and blank-padded, hence each
                    // Trim.
                    result.Add(new TokenInfoDto {
                        SlotId = slot.SlotId,
                        Label = info.Label.Trim(),
                        Manufacturer = info.ManufacturerId.Trim(),
                        Model = info.Model.Trim(),
                        SerialNumber = info.SerialNumber.Trim(),
                        LoginRequired = info.TokenFlags.LoginRequired,
                    });
                }
                catch (Exception ex)
                {
                    // A failure on one slot is only logged, and listing continues with the next
                    // slot.
                    logger.LogWarning(ex, "ListTokens: failed to read slot {SlotId}", slot.SlotId);
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "ListTokens: failed to load provider {Path}", providerPath);
            throw new InvalidOperationException(StringResources.GetString94() + ex.Message, ex);
        }

        return result;
    }

    /// <summary>
    /// Logs in to the token in the given slot and reads its X.509 certificates.
    /// </summary>
    public List<CertificateDto> ListCertificatesBySlot(string providerPath, ulong slotId, string pin)
    {
        // Unlike ListTokens, nothing here is caught around the load, the slot lookup or the login,
        // so those failures reach the caller.
        List<CertificateDto> results = [];

        using IPkcs11Library lib = Pkcs11Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Pkcs11Factories, providerPath, AppType.MultiThreaded);

        // Only slots with a token present are searched, so an id for an empty or unknown slot
        // throws.
        ISlot slot = lib.GetSlotList(SlotsType.WithTokenPresent).FirstOrDefault(s => s.SlotId == slotId)
                       ?? throw new InvalidOperationException(FormattableString.Invariant($"{StringResources.GetString95()}{slotId}{StringResources.GetString96()}"));

        using ISession session = slot.OpenSession(SessionType.ReadOnly);
        // Login sits before the try, so a failed login skips the logout in finally, while the
        // using still disposes the session.
        session.Login(CKU.CKU_USER, pin);
        try
        {
            // Search for CKO_CERTIFICATE + CKA_CERTIFICATE_TYPE = CKC_X_509
            List<IObjectAttribute> certAttrs =
            [
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
            ];

            // The template matches X.509 certificate objects only, so other certificate types are
            // never returned.
            List<IObjectHandle> certHandles = session.FindAllObjects(certAttrs);
            foreach (IObjectHandle h in certHandles)
            {
                try
                {
                    // CKA_VALUE holds the DER encoding of the certificate.
                    List<IObjectAttribute> attrs = session.GetAttributeValue(h, [CKA.CKA_VALUE]);
                    byte[]? der = attrs[0].GetValueAsByteArray();
                    if (der == null || der.Length == 0)
                        continue;

                    using X509Certificate2 cert = X509CertificateLoader.LoadCertificate(der);
                    // The source text joins a resource prefix with the slot id; for slot 3 it is
                    // that prefix followed by "3".
                    results.Add(CertificateService.ToDto(cert, FormattableString.Invariant($"{StringResources.GetString97()}{slotId}"), null, null));
                }
                catch (Exception ex)
                {
                    // A certificate that can't be read or parsed is logged and skipped, and the
                    // rest are still listed.
                    logger.LogWarning(ex, StringResources.GetString98());
                }
            }
        }
        finally
        {
            // Logout runs even when reading fails, and CloseSession swallows its errors so they
            // don't hide an earlier exception.
            CloseSession(session);
        }

        return results;
    }

    /// <summary>
    /// Reads the certificates of every token of every known PKCS#11 library
    /// without logging in.
    /// </summary>
    public List<CertificateDto> ListAllCertificates()
    {
        // No login happens here, and a PKCS#11 token without login shows only its public objects.
        List<CertificateDto> result = [];
        // Each distinct library arrives with a flag that says whether CA certificates should be
        // left out of its results.
        foreach ((string path, bool skipAuthorities) in NativeLibraryManifest.GetInstance().GetDistinctLibraries())
        {
            try
            {
                using IPkcs11Library lib = Pkcs11Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Pkcs11Factories, path, AppType.MultiThreaded);
                foreach (ISlot slot in lib.GetSlotList(SlotsType.WithTokenPresent))
                {
                    // A failure part-way through a slot drops the rest of that slot's certificates
                    // and keeps those already added.
                    try
                    {
                        string label = slot.GetTokenInfo().Label.Trim();
                        using ISession session = slot.OpenSession(SessionType.ReadOnly);
                        List<IObjectAttribute> certAttrs =
                        [
                            session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                            session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                        ];
                        foreach (IObjectHandle h in session.FindAllObjects(certAttrs))
                        {
                            byte[]? der = session.GetAttributeValue(h, [CKA.CKA_VALUE])[0].GetValueAsByteArray();
                            if (der == null || der.Length == 0)
                                continue;

                            using X509Certificate2 cert = X509CertificateLoader.LoadCertificate(der);
                            // A certificate is dropped only when its library's flag is set and its
                            // basic constraints mark it as a CA.
                            if (skipAuthorities && IsCertificateAuthority(cert))
                                continue;
                            // The source is a resource prefix plus the token label.
                            result.Add(CertificateService.ToDto(cert, StringResources.GetString99() + label, true, null));
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogDebug(ex, StringResources.GetString100(), path);
                    }
                }
            }
            catch (Exception ex)
            {
                // A library that fails to load is logged at debug level and the search moves on.
                logger.LogDebug(ex, StringResources.GetString101(), path);
            }
        }
        return result;
    }

    /// <summary>
    /// The first basic constraints extension decides; a certificate without one counts as not a CA.
    /// </summary>
    private static bool IsCertificateAuthority(X509Certificate2 cert)
    {
        foreach (X509Extension extension in cert.Extensions)
        {
            if (extension is X509BasicConstraintsExtension basicConstraints)
                return basicConstraints.CertificateAuthority;
        }
        return false;
    }

    /// <summary>
    /// Searches every known PKCS#11 library for a certificate with the given
    /// thumbprint and returns it with its source label.
    /// </summary>
    public (X509Certificate2 Cert, string Source)? FindCertificateByThumbprint(string thumbprint)
    {
        // Libraries are tried in manifest order, and the first matching certificate wins.
        foreach (string path in NativeLibraryManifest.GetInstance().GetLibraryPaths())
        {
            try
            {
                using IPkcs11Library lib = Pkcs11Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Pkcs11Factories, path, AppType.MultiThreaded);
                foreach (ISlot slot in lib.GetSlotList(SlotsType.WithTokenPresent))
                {
                    try
                    {
                        string label = slot.GetTokenInfo().Label.Trim();
                        using ISession session = slot.OpenSession(SessionType.ReadOnly);
                        List<IObjectAttribute> certAttrs =
                        [
                            session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                            session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                        ];
                        foreach (IObjectHandle h in session.FindAllObjects(certAttrs))
                        {
                            byte[]? der = session.GetAttributeValue(h, [CKA.CKA_VALUE])[0].GetValueAsByteArray();
                            if (der == null || der.Length == 0)
                                continue;

                            // No using here because a match is returned to the caller, who then
                            // owns it; a certificate that doesn't match is disposed below.
                            X509Certificate2 cert = X509CertificateLoader.LoadCertificate(der);
                            // The comparison ignores case, so "ab12…" matches "AB12…".
                            if (string.Equals(cert.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase))
                                return (cert, StringResources.GetString99() + label);
                            cert.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing slot is logged and the search goes on with the next slot.
                        logger.LogDebug(ex, StringResources.GetString102(), path);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, StringResources.GetString101(), path);
            }
        }
        // Null means no slot of any library held the thumbprint.
        return null;
    }

    /// <summary>
    /// Tries every known PKCS#11 library for the private key that belongs to
    /// the certificate with the given thumbprint.
    /// </summary>
    public KeyMaterialHolder? OpenSigningKeyByThumbprint(string thumbprint, string pin)
    {
        // "Certificate not found" and a library that fails to load move on to the next library. A
        // wrong or empty PIN or a missing key propagates and ends the search. Null means no
        // library had the certificate.
        foreach (string path in NativeLibraryManifest.GetInstance().GetLibraryPaths())
        {
            try
            {
                // Each attempt loads the library afresh, and on success the returned holder keeps
                // that library loaded.
                return OpenSigningKeyWithPin(path, thumbprint, pin);
            }
            catch (PrivateKeyNotFoundException)
            {
            }
            catch (UnmanagedException)
            {
            }
        }
        return null;
    }

    /// <summary>
    /// Looks up the key by CKA_ID first, taking the first hit. Failing that, it takes the token's
    /// RSA private key only if it is the only one, so zero or several RSA keys give null.
    /// </summary>
    private static IObjectHandle? FindPrivateKey(ISession session, byte[]? keyId)
    {
        IObjectAttributeFactory factory = session.Factories.ObjectAttributeFactory;
        // A certificate without a CKA_ID, or with an empty one, goes straight to the RSA fallback.
        if (keyId != null && keyId.Length > 0)
        {
            List<IObjectAttribute> byIdAttrs =
            [
                factory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                factory.Create(CKA.CKA_ID, keyId),
            ];
            List<IObjectHandle> byId = session.FindAllObjects(byIdAttrs);
            if (byId.Count > 0)
                return byId[0];
        }

        List<IObjectAttribute> rsaAttrs =
        [
            factory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
            factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA),
        ];
        List<IObjectHandle> rsaKeys = session.FindAllObjects(rsaAttrs);
        // For example, a token with two RSA keys and no CKA_ID match gives null, because neither
        // key can be picked over the other.
        if (rsaKeys.Count != 1)
            return null;
        return rsaKeys[0];
    }

    /// <summary>
    /// Finds the X.509 certificate with the given thumbprint in the session, with its CKA_ID, by
    /// which the private key is looked up. Certificates that don't match are disposed; the caller
    /// owns the one returned.
    /// </summary>
    private static X509Certificate2? FindCertificate(ISession session, string thumbprint, out byte[]? keyId)
    {
        List<IObjectAttribute> certAttrs =
        [
            session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
            session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
        ];
        foreach (IObjectHandle h in session.FindAllObjects(certAttrs))
        {
            // Both attributes are read in one call and come back in request order: attrs[0] is the
            // DER value and attrs[1] is the id.
            List<IObjectAttribute> attrs = session.GetAttributeValue(h, [CKA.CKA_VALUE, CKA.CKA_ID]);
            byte[]? der = attrs[0].GetValueAsByteArray();
            if (der == null || der.Length == 0)
                continue;

            // Not under using, because the matching certificate is returned and the caller owns
            // it.
            X509Certificate2 cert = X509CertificateLoader.LoadCertificate(der);
            if (string.Equals(cert.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase))
            {
                // The id can be null or empty, and FindPrivateKey handles both.
                keyId = attrs[1].GetValueAsByteArray();
                return cert;
            }
            cert.Dispose();
        }
        // The out parameter must be set on every path, so a miss returns a null id as well.
        keyId = null;
        return null;
    }

    /// <summary>
    /// Opens the private key of the certificate with the given thumbprint on a
    /// token of the given library, logging in with the PIN. The returned holder
    /// owns the library and the session.
    /// </summary>
    public KeyMaterialHolder OpenSigningKeyWithPin(string providerPath, string thumbprint, string pin)
    {
        // Nullable so it can be cleared once the holder takes ownership, which stops the outer
        // finally from disposing it.
        IPkcs11Library? lib = Pkcs11Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Pkcs11Factories, providerPath, AppType.MultiThreaded);
        try
        {
            // Slots are tried in order, and a slot without the certificate moves on through
            // continue, which still disposes its session in the finally.
            foreach (ISlot slot in lib.GetSlotList(SlotsType.WithTokenPresent))
            {
                ISession? session = slot.OpenSession(SessionType.ReadOnly);
                try
                {
                    X509Certificate2? signingCert = FindCertificate(session, thumbprint, out byte[]? keyId);

                    if (signingCert == null)
                        continue;

                    // The empty PIN is checked only after the certificate is found, so a library
                    // that lacks it still moves the search on. Here the InvalidOperationException
                    // ends OpenSigningKeyByThumbprint's search.
                    if (string.IsNullOrEmpty(pin))
                    {
                        signingCert.Dispose();
                        throw new InvalidOperationException(StringResources.GetString103());
                    }

                    try
                    {
                        try
                        {
                            session.Login(CKU.CKU_USER, pin);
                        }
                        catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_USER_ALREADY_LOGGED_IN)
                        {
                            // If a user is already logged in on the token, it logs out and retries
                            // once; a second failure propagates.
                            session.Logout();
                            session.Login(CKU.CKU_USER, pin);
                        }
                    }
                    catch (Pkcs11Exception ex)
                        when (ex.RV is CKR.CKR_PIN_INCORRECT
                                    or CKR.CKR_PIN_INVALID
                                    or CKR.CKR_PIN_LEN_RANGE)
                    {
                        // An incorrect, invalid or wrong-length PIN becomes
                        // InvalidOperationException; any other Pkcs11Exception propagates as it
                        // is.
                        signingCert.Dispose();
                        throw new InvalidOperationException(StringResources.GetString104());
                    }

                    // The key is looked up by the certificate's CKA_ID, with FindPrivateKey's
                    // single-RSA-key fallback.
                    IObjectHandle? keyHandle = FindPrivateKey(session, keyId);
                    if (keyHandle == null)
                    {
                        signingCert.Dispose();
                        throw new InvalidOperationException(StringResources.GetString105());
                    }

                    int keySize;
                    using (RSA? publicKey = signingCert.GetRSAPublicKey())
                    {
                        // A certificate without an RSA public key gives null, and the size then
                        // defaults to 2048.
                        keySize = publicKey != null ? publicKey.KeySize : 2048;
                    }

                    Pkcs11Rsa rsaKey = new(session, keyHandle, keySize);
                    // The holder disposes the key, the session and the library, and the true
                    // argument marks the PIN as applied.
                    KeyMaterialHolder holder = new(signingCert, rsaKey, true, new IDisposable[] { rsaKey, session, lib });
                    // Clearing the locals stops both finally blocks from disposing what the holder
                    // now owns; without this the returned key would point at a closed session and
                    // an unloaded library.
                    session = null;
                    lib = null;
                    logger.LogInformation(StringResources.GetString106(), signingCert.Subject);
                    return holder;
                }
                finally
                {
                    session?.Dispose();
                }
            }

            // Reached only when no slot held the certificate; OpenSigningKeyByThumbprint treats
            // this as a reason to try the next library.
            throw new PrivateKeyNotFoundException(thumbprint);
        }
        finally
        {
            // Disposes the library on every failure path, including the exceptions thrown above.
            lib?.Dispose();
        }
    }

    /// <summary>
    /// Logs in to the token in the given slot and signs the digest with the
    /// private key of the certificate with the given thumbprint (CKM_SHA256_RSA_PKCS).
    /// </summary>
    /// <param name="providerPath">Path to the PKCS#11 driver DLL.</param>
    /// <param name="slotId">PKCS#11 slot ID to use.</param>
    /// <param name="pin">Token PIN, passed directly to C_Login.</param>
    /// <param name="digest">Raw bytes to sign.</param>
    /// <param name="thumbprint">Thumbprint of the signing certificate.</param>
    public byte[] SignDigest(string providerPath, ulong slotId, string pin, byte[] digest, string thumbprint)
    {
        using IPkcs11Library lib = Pkcs11Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Pkcs11Factories, providerPath, AppType.MultiThreaded);

        // The same slot lookup as in ListCertificatesBySlot: only slots with a token present
        // count.
        ISlot? slot = lib.GetSlotList(SlotsType.WithTokenPresent)
            .FirstOrDefault(s => s.SlotId == slotId);
        if (slot == null)
            throw new InvalidOperationException(FormattableString.Invariant($"{StringResources.GetString95()}{slotId}{StringResources.GetString96()}"));

        using ISession session = slot.OpenSession(SessionType.ReadWrite);
        // The session is read-write and the login comes before the try, so a failed login skips
        // the logout.
        session.Login(CKU.CKU_USER, pin);
        try
        {
            // The key is the one whose CKA_ID is the certificate's, as in OpenSigningKeyWithPin;
            // the certificate itself isn't needed.
            FindCertificate(session, thumbprint, out byte[]? keyId)?.Dispose();
            // When no certificate matches, keyId is null and the token's single RSA key, if there
            // is one, is used.
            IObjectHandle key = FindPrivateKey(session, keyId)
                ?? throw new InvalidOperationException(StringResources.GetString107());

            using IMechanism mech = session.Factories.MechanismFactory.Create(CKM.CKM_SHA256_RSA_PKCS);
            // CKM_SHA256_RSA_PKCS hashes the given bytes with SHA-256 on the token before the
            // PKCS#1 v1.5 signature, so the bytes are signed as message data.
            return session.Sign(mech, key, digest);
        }
        finally
        {
            // Logout runs even when the key lookup or the signing fails.
            CloseSession(session);
        }
    }

    /// <summary>
    /// Logs out a PKCS#11 session. Failures are non-fatal.
    /// </summary>
    private void CloseSession(ISession session)
    {
        try
        {
            // Disposing the session is left to the caller; this call only ends the login.
            session.Logout();
        }
        catch (Exception ex)
        {
            // A failed logout, for example on a session that never logged in, is logged at debug
            // level only.
            logger.LogDebug(ex, StringResources.GetString108());
        }
    }
}
