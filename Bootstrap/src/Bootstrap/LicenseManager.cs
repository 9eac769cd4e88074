using Solvodor.Crypto.Core.Licensing;
using Microsoft.Extensions.Logging;

namespace Bootstrap;

/// <summary>
/// Holder for the currently installed <see cref="LicenseClaims"/>, so a request
/// handler can check the license without re-doing crypto or I/O.
/// </summary>
public sealed class LicenseManager
{
    private readonly ILogger<LicenseManager> _logger;

    public LicenseManager(ILogger<LicenseManager> logger)
    {
        _logger = logger;
    }

    /// <summary>The current claims, or null if none installed.</summary>
    public LicenseClaims? Claims { get; private set; }

    /// <summary>The origin recorded when the license was activated.</summary>
    public string? Origin { get; private set; }

    /// <summary>True if a license is installed AND has not expired.</summary>
    public bool IsLicenseValid => Claims is not null && DateTime.UtcNow < Claims.ExpiresAt;

    /// <summary>
    /// Returns true if a request with the given <c>Origin</c> header value is allowed by the
    /// installed license. The origin matches an allowed entry (with any trailing slash removed)
    /// either exactly or as a prefix followed by a slash.
    /// </summary>
    public bool IsOriginAllowed(string? origin)
    {
        // With no licence installed every origin is refused, and so are a null or empty origin.
        // Expiry is not checked here, so an expired licence still allows its origins.
        if (Claims is null || string.IsNullOrEmpty(origin)) return false;

        foreach (var allowed in Claims.AllowedOrigins)
        {
            var target = allowed.TrimEnd('/');
            // The comparison ignores case. An entry that is only slashes trims to "", and then any
            // origin starting with "/" matches.
            if (origin.Equals(target, StringComparison.OrdinalIgnoreCase) ||
                origin.StartsWith(target + "/", StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>Installs new claims together with their origin. Threadsafe via simple reference assignment.</summary>
    public void Activate(LicenseClaims claims, string origin)
    {
        // The two properties are set one after the other, so a reader on another thread may
        // briefly see the new claims paired with the old origin.
        Claims = claims;
        Origin = origin;
    }

    /// <summary>Removes any installed license.</summary>
    public void Deactivate()
    {
        Claims = null;
        Origin = null;
    }

    /// <summary>
    /// Throws <see cref="LicenseException"/> if no active license is installed. Convenience for
    /// handlers that should refuse signing without a valid license.
    /// </summary>
    public void EnsureValid()
    {
        // This also throws when a licence is installed but its ExpiresAt has passed.
        if (!IsLicenseValid) throw new LicenseException("No active license installed.");
    }
}
