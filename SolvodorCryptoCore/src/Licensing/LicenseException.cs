/*
 * Signals a rejected license; ValidateAsync throws it for each failed check.
 */
namespace Solvodor.Crypto.Core.Licensing;

public sealed class LicenseException(string message) : Exception(message);
