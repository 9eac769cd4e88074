/*
 * Carries the outcome of a signature check: validity, signer, signing time, a message and optional
 * timestamp details.
 */
namespace Solvodor.Crypto.Signing;

public sealed record VerifyResult
{
    public required bool Valid { get; init; }
    public string? SignerSubject { get; init; }
    public string? SigningTime { get; init; }
    public string? Message { get; init; }
    // Штатный RFC 3161 timestamp (OID 1.2.840.113549.1.9.16.2.14), если есть,
    // иначе пустые значения.
    public bool HasTimestamp { get; init; }
    public string? TspTime { get; init; }
    public string? TspSerial { get; init; }
    public string? TspIssuer { get; init; }
    public string? TspPolicyOid { get; init; }

    /// <summary>
    /// Only Valid and Message are set, so every other field is left null or false, including
    /// HasTimestamp.
    /// </summary>
    public static VerifyResult Invalid(string message) =>
        new() { Valid = false, Message = message };
}
