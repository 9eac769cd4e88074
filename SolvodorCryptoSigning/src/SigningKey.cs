/*
 * Bundles a certificate, its private key and a Silent flag that defaults to true.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Solvodor.Crypto.Signing;

public sealed record SigningKey(
    X509Certificate2 Certificate,
    AsymmetricAlgorithm PrivateKey,
    bool Silent = true);
