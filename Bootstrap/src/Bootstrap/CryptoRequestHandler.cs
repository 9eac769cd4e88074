/*
 * Routes each incoming CryptoRequest to a certificate, signing, verification, encryption, PFX or
 * token operation, and returns a CryptoResponse that carries the request id. HandleRequestAsync
 * first applies a license gate. Three actions, and any sender origin that IsFromSupportedBrowser
 * matches, skip it. The gate then picks a handler by comparing the action string with resource
 * strings. License state is shared between the LicenseManager and per-origin cache files.
 * Initializing a session validates a token against the sender origin, activates it and caches it;
 * a later request can reload that cached token, and closing the session deletes it. Certificates
 * are looked up in token, card and then system-store order, and the signers are chosen by format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Solvodor.Crypto.Core.Licensing;
using Solvodor.Crypto.NativeHost.Protocol;
using Solvodor.Crypto.Signing;
using Microsoft.Extensions.Logging;

namespace Bootstrap;

/// <summary>
/// Holds no per-request state apart from the LicenseManager it is given, so one activation affects
/// every later request from any origin.
/// </summary>
public sealed class CryptoRequestHandler
{
    private readonly CertificateService _certStore;
    private readonly TokenCertificateStore _tokens;
    private readonly CardCertificateLocator _cardCerts;
    private readonly CryptoService _crypto;
    private readonly LicenseManager _license;
    private readonly ILogger<CryptoRequestHandler> _logger;
    /// <summary>
    /// Reported to callers in the response of the action matched by GetString112, next to
    /// HostVersion.
    /// </summary>
    private const int ProtocolVersion = 2;
    /// <summary>
    /// The three signature services are created here rather than injected, and they are reused for
    /// both signing and verification.
    /// </summary>
    private readonly CmsSignatureService _cmsSigner;
    private readonly XadesSignatureService _xadesSigner;
    private readonly PadesSignatureService _padesSigner;

    private static readonly string HostVersion =
        Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? StringResources.GetString55();

    /// <summary>
    /// Property names are matched case-insensitively, so both "thumbprint" and "Thumbprint" in the
    /// request params bind to the same property.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
        { PropertyNameCaseInsensitive = true };

    // Built-in license validator: uses LicenseKeys.Builtin.
    private static readonly LicenseValidator LicenseChecker =
        new(new StaticLicenseKeyProvider(LicenseKeys.Builtin));

    /// <summary>
    /// Only the stores, the crypto service, the license manager and the logger come from the
    /// caller.
    /// </summary>
    public CryptoRequestHandler(
        CertificateService certStore,
        TokenCertificateStore tokens,
        CardCertificateLocator cardCerts,
        CryptoService crypto,
        LicenseManager license,
        ILogger<CryptoRequestHandler> logger)
    {
        _certStore = certStore;
        _tokens = tokens;
        _cardCerts = cardCerts;
        _crypto = crypto;
        _license = license;
        _logger = logger;
        _cmsSigner = new CmsSignatureService();
        _xadesSigner = new XadesSignatureService();
        _padesSigner = new PadesSignatureService();
    }

    /// <summary>
    /// Never throws a LicenseException to the caller: license failures become failed responses.
    /// Errors from the handlers themselves, such as bad Base64, still propagate.
    /// </summary>
    public async Task<CryptoResponse> HandleRequestAsync(CryptoRequest request, CancellationToken ct)
    {
        _logger.LogDebug(StringResources.GetString111(),
            request.Action, request.RequestId);

        // Actions that must work before any license is present (status / pre-handshake).
        bool exemptFromLicense =
            request.Action == StringResources.GetString112() ||
            request.Action == StringResources.GetString113() ||
            request.Action == StringResources.GetString114();

        // Both conditions must hold for the gate to run, so a non-exempt action from an origin
        // matching one of the three prefixes skips licensing entirely.
        if (!exemptFromLicense && !IsFromSupportedBrowser(request.SenderOrigin))
        {
            // Reloads the cached token only when no license is active or the active one belongs to
            // another origin. This lets a restarted host resume a session without another
            // initialize call.
            if (!_license.IsLicenseValid || !_license.IsOriginAllowed(request.SenderOrigin))
                TryLoadLicenseFromOrigin(request.SenderOrigin);
            // EnsureValid signals failure by throwing, and its message goes back to the caller
            // unchanged.
            try { _license.EnsureValid(); }
            catch (LicenseException ex)
            {
                return CryptoResponse.Fail(request.RequestId, ex.Message);
            }
            // A license can be valid yet bound to a different origin, so this second check stops
            // one site from using a session activated by another.
            if (!_license.IsOriginAllowed(request.SenderOrigin))
            {
                return CryptoResponse.Fail(request.RequestId, StringResources.GetString16());
            }
        }

        // Each arm compares the action with a resource string, and the first match wins. The
        // action matched by GetString116 only reports success and does no work. An unknown action
        // fails with GetString126 followed by the action text.
        return request.Action switch
        {
            _ when request.Action == StringResources.GetString112() => CryptoResponse.Ok(request.RequestId,
                new { alive = true, version = HostVersion, protocolVersion = ProtocolVersion }),
            _ when request.Action == StringResources.GetString113() => await HandleInitializeSessionAsync(request, ct),
            _ when request.Action == StringResources.GetString114() => HandleCloseSession(request),
            _ when request.Action == StringResources.GetString116() => CryptoResponse.Ok(request.RequestId, new { success = true }),
            _ when request.Action == StringResources.GetString117() => await HandleListCertificatesAsync(request, ct),
            _ when request.Action == StringResources.GetString118() => await HandleGetCertificateInfoAsync(request, ct),
            _ when request.Action == StringResources.GetString115() => await HandleSignAsync(request, ct),
            _ when request.Action == StringResources.GetString119() => HandleSignRaw(request),
            _ when request.Action == StringResources.GetString123() => await HandleVerifyAsync(request, ct),
            _ when request.Action == StringResources.GetString120() => await HandleEncryptAsync(request, ct),
            _ when request.Action == StringResources.GetString121() => await HandleDecryptAsync(request, ct),
            _ when request.Action == StringResources.GetString122() => await HandleLoadPfxAsync(request, ct),
            _ when request.Action == StringResources.GetString124() => await HandleGetTokensAsync(request, ct),
            _ when request.Action == StringResources.GetString125() => HandleSetTokenPin(request),
            _ => CryptoResponse.Fail(request.RequestId, StringResources.GetString126() + request.Action),
        };
    }

    // =========================================================================
    // License / session
    // =========================================================================

    private Task<CryptoResponse> HandleInitializeSessionAsync(CryptoRequest request, CancellationToken ct)
    {
        // Missing params and a blank token are both rejected before any validation runs.
        var p = Deserialize<InitParams>(request.Params);
        if (p is null || string.IsNullOrWhiteSpace(p.LicenseToken))
            return Task.FromResult(CryptoResponse.Fail(request.RequestId,
                StringResources.GetString38()));

        try
        {
            // Validate against the browser's origin — stops a token being copied
            // from one site to another.
            var claims = LicenseChecker.ValidateAsync(
                p.LicenseToken!, request.SenderOrigin, CancellationToken.None).GetAwaiter().GetResult();

            // Activation binds the claims to this origin, which IsOriginAllowed later checks.
            _license.Activate(claims, request.SenderOrigin);
            // Caching the token lets TryLoadLicenseFromOrigin restore this session for the same
            // origin later.
            CacheFiles.WriteCache(request.SenderOrigin, p.LicenseToken!);

            _logger.LogInformation(
                StringResources.GetString39(),
                claims.CustomerName, request.SenderOrigin, claims.ExpiresAt);

            return Task.FromResult(CryptoResponse.Ok(request.RequestId,
                new { customerName = claims.CustomerName, expiresAt = claims.ExpiresAt, features = claims.Features }));
        }
        catch (LicenseException ex)
        {
            // A failed initialize also clears any license activated earlier, so one bad token ends
            // the current session.
            _license.Deactivate();
            _logger.LogWarning(StringResources.GetString40(), ex.Message);
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, ex.Message));
        }
    }

    /// <summary>
    /// Always reports success, even when nothing was cached or active.
    /// </summary>
    private CryptoResponse HandleCloseSession(CryptoRequest request)
    {
        // The cache is removed for the sender origin whether or not that origin owns the active
        // license.
        CacheFiles.RemoveCache(request.SenderOrigin);
        // Deactivation happens only when the active license belongs to this origin, so one site
        // cannot end another site's session.
        if (_license.IsOriginAllowed(request.SenderOrigin))
            _license.Deactivate();
        return CryptoResponse.Ok(request.RequestId, new { success = true });
    }

    // =========================================================================
    // Certificates
    // =========================================================================

    private Task<CryptoResponse> HandleListCertificatesAsync(CryptoRequest request, CancellationToken ct)
    {
        // Merge the certificates of the store, the token source and the card locator.
        var byThumbprint = new Dictionary<string, CertificateDto>(StringComparer.OrdinalIgnoreCase);
        // Store entries go in first. A later store entry with the same thumbprint, in any letter
        // case, replaces an earlier one.
        foreach (var cert in _certStore.ListCertificates())
            byThumbprint[cert.Thumbprint] = cert;

        // Starts empty even though store entries already exist. The first token or card entry for
        // a thumbprint therefore overwrites the store entry with that key instead of being
        // suffixed.
        var seenThumbprints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Each source fails on its own, so a token library error doesn't hide the cards.
        try
        {
            foreach (var cert in _tokens.ListAllCertificates())
                AddUnique(cert);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, StringResources.GetString41());
        }
        try
        {
            foreach (var cert in _cardCerts.ListCertificates())
                AddUnique(cert);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, StringResources.GetString41());
        }

        return Task.FromResult(CryptoResponse.Ok(request.RequestId,
            new { certificates = byThumbprint.Values.ToList() }));

        // The first auxiliary entry for a thumbprint takes the thumbprint as key;
        // later duplicates are keyed by thumbprint and source so they stay selectable.
        void AddUnique(CertificateDto cert)
        {
            // For example, if the store, a token and a card all hold thumbprint AB, the token
            // entry replaces the store entry under AB, and the card entry is added under AB plus
            // GetString56 plus its source.
            var key = seenThumbprints.Add(cert.Thumbprint)
                ? cert.Thumbprint
                : cert.Thumbprint + StringResources.GetString56() + cert.Source;
            byThumbprint[key] = cert;
        }
    }

    private Task<CryptoResponse> HandleGetCertificateInfoAsync(CryptoRequest request, CancellationToken ct)
    {
        var p = Deserialize<GetCertificateInfoParams>(request.Params);
        if (p is null)
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, StringResources.GetString42()));

        try
        {
            // The returned certificate is owned here and disposed in the finally block, whether or
            // not building the DTO succeeds.
            var cert = ResolveCertificate(p.Thumbprint, out var source, p.DeviceId);
            try
            {
                // The result is true when the source starts with either prefix and null otherwise,
                // never false, so the DTO builder is left to decide the other cases.
                bool? isToken = source.StartsWith(StringResources.GetString43(), StringComparison.OrdinalIgnoreCase) ||
                                source.StartsWith(StringResources.GetString44(), StringComparison.OrdinalIgnoreCase) ? true : null;
                var dto = CertificateService.ToDto(cert, source, isToken, null);
                return Task.FromResult(CryptoResponse.Ok(request.RequestId, new { certificate = dto }));
            }
            finally { cert?.Dispose(); }
        }
        catch (CryptographicException ex)
        {
            // Only cryptographic errors become failed responses; other exceptions from the lookups
            // propagate.
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, ex.Message));
        }
    }

    /// <summary>
    /// Lookup order decides which copy wins when a thumbprint exists in several places. The caller
    /// owns and must dispose the returned certificate.
    /// </summary>
    private X509Certificate2 ResolveCertificate(string thumbprint, out string source, string? deviceId = null)
    {
        // The token lookup ignores deviceId, so a token match is used even when the caller named a
        // specific device.
        var tokenHit = _tokens.FindCertificateByThumbprint(thumbprint);
        if (tokenHit is not null)
        {
            source = tokenHit.Value.Source;
            return tokenHit.Value.Cert;
        }

        // For card hits, the device name is reported as the source.
        var cardHit = _cardCerts.FindCertificate(thumbprint, deviceId);
        if (cardHit is not null)
        {
            source = cardHit.Value.Device;
            return cardHit.Value.Cert;
        }

        // The system store is the last fallback, and it also supplies the source name.
        var (cert, storeSource) = _certStore.FindCertificateWithStore(thumbprint);
        source = storeSource;
        return cert;
    }

    // =========================================================================
    // Sign / Verify
    // =========================================================================

    private async Task<CryptoResponse> HandleSignAsync(CryptoRequest request, CancellationToken ct)
    {
        // Params are validated for presence only; the field contents are checked by the decoders
        // and the signers.
        var p = Deserialize<SignParams>(request.Params);
        if (p is null)
            return CryptoResponse.Fail(request.RequestId, StringResources.GetString42());

        // Invalid Base64 throws a FormatException, which propagates out of the handler.
        var dataBytes = Convert.FromBase64String(p.DataBase64);
        // The key handle is disposed when the method returns, after every signer has finished with
        // it.
        using var key = SigningKeyProvider.OpenSigningKey(p.Thumbprint, p.Pin, p.DeviceId);
        // The ownership flag from the handle is passed to SigningKey along with the certificate
        // and private key.
        var signingKey = new SigningKey(key.GetCertificate(), key.GetAsymmetricKey(), key.IsKeyOwned());

        // Dispatch to the format-specific signer.
        byte[] sigBytes;
        // The format is uppercased with invariant culture before it is compared with each resource
        // string.
        switch (p.Format.ToUpperInvariant())
        {
            case var f when f == StringResources.GetString127():
                // The CMS signer takes the timestamp URL before the detached flag. The XAdES
                // signer takes them in the opposite order.
                sigBytes = await _cmsSigner.SignAsync(StringResources.GetString133(), dataBytes, signingKey, p.TspUrl, p.Detached, ct);
                break;
            // Same CMS path as above, but with a different profile and no timestamp URL.
            case var f when f == StringResources.GetString128() || f == StringResources.GetString129():
                sigBytes = await _cmsSigner.SignAsync(StringResources.GetString134(), dataBytes, signingKey, null, p.Detached, ct);
                break;
            case var f when f == StringResources.GetString50():
                // Only this XAdES case forwards the timestamp URL.
                sigBytes = await _xadesSigner.SignAsync(StringResources.GetString130(), dataBytes, signingKey, p.Detached, p.TspUrl, ct);
                break;
            case var f when f == StringResources.GetString46() || f == StringResources.GetString48():
                sigBytes = await _xadesSigner.SignAsync(StringResources.GetString131(), dataBytes, signingKey, p.Detached, null, ct);
                break;
            case var f when f == StringResources.GetString51() || f == StringResources.GetString53():
                sigBytes = await _xadesSigner.SignAsync(StringResources.GetString132(), dataBytes, signingKey, p.Detached, null, ct);
                break;
            case var f when f == StringResources.GetString52():
                // PAdES ignores p.Detached and always passes true. Only this PAdES case forwards
                // the timestamp URL.
                sigBytes = await _padesSigner.SignAsync(StringResources.GetString135(), dataBytes, signingKey, p.TspUrl, true, ct);
                break;
            case var f when f == StringResources.GetString47() || f == StringResources.GetString49():
                sigBytes = await _padesSigner.SignAsync(StringResources.GetString136(), dataBytes, signingKey, null, true, ct);
                break;
            default:
                // Any format not matched above falls back to CMS with the GetString137 profile and
                // no timestamp.
                sigBytes = await _cmsSigner.SignAsync(StringResources.GetString137(), dataBytes, signingKey, null, p.Detached, ct);
                break;
        }

        return CryptoResponse.Ok(request.RequestId, new { signature = Convert.ToBase64String(sigBytes) });
    }

    /// <summary>
    /// Produces a bare RSA signature with no container, returned along with the signer certificate
    /// so the caller can verify it.
    /// </summary>
    private CryptoResponse HandleSignRaw(CryptoRequest request)
    {
        var p = Deserialize<SignRawParams>(request.Params);
        if (p is null)
            return CryptoResponse.Fail(request.RequestId, StringResources.GetString42());

        var dataBytes = Convert.FromBase64String(p.DataBase64);
        using var key = SigningKeyProvider.OpenSigningKey(p.Thumbprint, p.Pin, p.DeviceId);
        // Non-RSA keys are rejected before any hashing is done.
        if (key.GetAsymmetricKey() is not RSA rsa)
            return CryptoResponse.Fail(request.RequestId, StringResources.GetString45());

        var hash = SHA256.HashData(dataBytes);
        // The data is hashed with SHA-256 and signed with PKCS#1 v1.5 padding, so the result
        // length equals the RSA modulus size, for example 256 bytes for a 2048-bit key.
        var sig = rsa.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The certificate is sent as Base64 of its raw DER bytes.
        return CryptoResponse.Ok(request.RequestId, new
        {
            signatureBase64 = Convert.ToBase64String(sig),
            certificateBase64 = Convert.ToBase64String(key.GetCertificate().RawData),
            thumbprint = key.GetCertificate().Thumbprint,
        });
    }

    private Task<CryptoResponse> HandleVerifyAsync(CryptoRequest request, CancellationToken ct)
    {
        var p = Deserialize<VerifyParams>(request.Params);
        if (p is null)
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, StringResources.GetString42()));

        var sigBytes = Convert.FromBase64String(p.SignatureBase64);
        // Data is optional: without DataBase64, null is passed and the signature must carry its
        // own content.
        var dataBytes = p.DataBase64 is not null ? Convert.FromBase64String(p.DataBase64) : null;

        VerifyResultDto result;
        // The XAdES and PAdES sets match the format strings used by HandleSignAsync. Every other
        // format, including the CMS ones, falls through to CMS verification.
        switch (p.Format.ToUpperInvariant())
        {
            case var f when f == StringResources.GetString46() || f == StringResources.GetString48() ||
                            f == StringResources.GetString50() || f == StringResources.GetString51() ||
                            f == StringResources.GetString53():
                {
                    var r = _xadesSigner.Verify(sigBytes, dataBytes);
                    result = VerifyResultMapper.ToDto(r);
                    break;
                }
            case var f when f == StringResources.GetString47() || f == StringResources.GetString49() ||
                            f == StringResources.GetString52():
                {
                    // PAdES verification takes only the signature bytes, so any supplied data is
                    // ignored here.
                    var r = _padesSigner.Verify(sigBytes);
                    result = VerifyResultMapper.ToDto(r);
                    break;
                }
            default:
                {
                    var r = _cmsSigner.Verify(sigBytes, dataBytes);
                    result = VerifyResultMapper.ToDto(r);
                    break;
                }
        }

        // The mapped result is returned as a success response; a failed verification is reported
        // inside the result, not as a failed response.
        return Task.FromResult(CryptoResponse.Ok(request.RequestId, result));
    }

    // =========================================================================
    // Encrypt / Decrypt
    // =========================================================================

    private Task<CryptoResponse> HandleEncryptAsync(CryptoRequest request, CancellationToken ct)
    {
        var p = Deserialize<EncryptParams>(request.Params);
        if (p is null)
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, StringResources.GetString42()));

        var dataBytes = Convert.FromBase64String(p.DataBase64);
        // The source is discarded and no device id is passed, so the first match in
        // ResolveCertificate's order is used.
        var cert = ResolveCertificate(p.Thumbprint, out _);
        try
        {
            // The certificate is disposed after encryption, whether or not EncryptForCertificate
            // throws.
            var cipher = _crypto.EncryptForCertificate(dataBytes, cert);
            return Task.FromResult(CryptoResponse.Ok(request.RequestId,
                new { cipher = Convert.ToBase64String(cipher) }));
        }
        finally { cert?.Dispose(); }
    }

    private Task<CryptoResponse> HandleDecryptAsync(CryptoRequest request, CancellationToken ct)
    {
        var p = Deserialize<DecryptParams>(request.Params);
        if (p is null)
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, StringResources.GetString42()));

        var cipherBytes = Convert.FromBase64String(p.DataBase64);
        // Decryption is fully delegated; the thumbprint, PIN and device id select the key inside
        // CryptoService.
        var plain = _crypto.DecryptWithCard(cipherBytes, p.Thumbprint, p.Pin, p.DeviceId);
        return Task.FromResult(CryptoResponse.Ok(request.RequestId,
            new { decrypted = Convert.ToBase64String(plain) }));
    }

    // =========================================================================
    // Soft stores + token management
    // =========================================================================

    private Task<CryptoResponse> HandleLoadPfxAsync(CryptoRequest request, CancellationToken ct)
    {
        var p = Deserialize<LoadPfxParams>(request.Params);
        if (p is null)
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, StringResources.GetString42()));

        var pfxBytes = Convert.FromBase64String(p.PfxBase64);
        // Whatever ImportPfx returns is sent back as the certificate field.
        var cert = _certStore.ImportPfx(pfxBytes, p.Password);
        return Task.FromResult(CryptoResponse.Ok(request.RequestId, new { certificate = cert }));
    }

    private Task<CryptoResponse> HandleGetTokensAsync(CryptoRequest request, CancellationToken ct)
    {
        var p = Deserialize<GetTokensParams>(request.Params);
        if (p is null)
            return Task.FromResult(CryptoResponse.Fail(request.RequestId, StringResources.GetString42()));

        // The caller picks which PKCS#11 library to enumerate for this request.
        var tokens = _tokens.ListTokens(p.Pkcs11Library);
        return Task.FromResult(CryptoResponse.Ok(request.RequestId, new { tokens }));
    }

    private CryptoResponse HandleSetTokenPin(CryptoRequest request)
    {
        var p = Deserialize<SetTokenPinParams>(request.Params);
        if (p is null || string.IsNullOrWhiteSpace(p.Thumbprint))
            return CryptoResponse.Fail(request.RequestId, StringResources.GetString42());

        // A null PIN is stored as GetString54, so clearing and setting both go through the same
        // call.
        ThumbprintCache.Store(p.Thumbprint, p.Pin ?? StringResources.GetString54(), null);
        return CryptoResponse.Ok(request.RequestId, new { success = true });
    }

    // =========================================================================
    // Helpers
    // =========================================================================

    private static T? Deserialize<T>(JsonElement? element) where T : class
    {
        // Absent params give null, which every handler turns into a failed response.
        if (element is null) return null;
        return element.Value.Deserialize<T>(JsonOptions);
    }

    /// <summary>
    /// Prefix matching is case-insensitive, and a null origin is never matched.
    /// </summary>
    private static bool IsFromSupportedBrowser(string? origin)
    {
        if (origin is null) return false;
        return origin.StartsWith(StringResources.GetString34(), StringComparison.OrdinalIgnoreCase)
            || origin.StartsWith(StringResources.GetString35(), StringComparison.OrdinalIgnoreCase)
            || origin.StartsWith(StringResources.GetString36(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Does nothing and reports nothing when no token is cached, leaving HandleRequestAsync to fail
    /// in EnsureValid.
    /// </summary>
    private void TryLoadLicenseFromOrigin(string? origin)
    {
        // The cache is keyed by origin, so only the token written for this exact origin is tried.
        var token = CacheFiles.ReadCache(origin);
        if (token is null)
            return;

        try
        {
            // Validation is bound to the same origin as in HandleInitializeSessionAsync, so a
            // token cached for one site cannot activate another.
            var claims = LicenseChecker.ValidateAsync(
                token, origin, CancellationToken.None).GetAwaiter().GetResult();
            _license.Activate(claims, origin);
            _logger.LogInformation(StringResources.GetString37(), origin);
        }
        catch (LicenseException)
        {
            // A cached token that fails validation is deleted so it is not retried on every
            // request. Other exceptions propagate to HandleRequestAsync.
            CacheFiles.RemoveCache(origin);
        }
    }
}
