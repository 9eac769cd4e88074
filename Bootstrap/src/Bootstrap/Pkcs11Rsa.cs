/*
 * Adapts a private key object in an open PKCS#11 session to the .NET RSA type, so callers can sign
 * and decrypt through the standard API. Signing builds the PKCS#1 DigestInfo in managed code and
 * has the token apply the raw CKM_RSA_PKCS mechanism. Decryption uses CKM_RSA_PKCS_OAEP with
 * SHA-256. The caller supplies the session and key handle, and both must stay valid while this
 * object is used.
 */
using System.Security.Cryptography;
using Common;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.MechanismParams;

namespace Bootstrap;

/// <summary>
/// Exposes a PKCS#11 private key in an open session through the <see cref="RSA"/> API.
/// </summary>
internal sealed class Pkcs11Rsa : RSA
{
    private readonly ISession _session;
    private readonly IObjectHandle _privateKey;

    public Pkcs11Rsa(ISession session, IObjectHandle privateKey, int keySize)
    {
        _session = session;
        _privateKey = privateKey;
        // Setting KeySizeValue makes the inherited KeySize report the size given by the caller.
        KeySizeValue = keySize;
    }

    public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
    {
        if (padding != RSASignaturePadding.Pkcs1)
        {
            throw new CryptographicException(StringResources.GetString84());
        }

        // CKM_RSA_PKCS adds only the PKCS#1 v1.5 padding, so the DigestInfo header is prefixed
        // here. The hash length is not checked against the algorithm.
        var digestInfo = Concat(GetDigestInfoPrefix(hashAlgorithm), hash);
        using var mechanism = _session.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS);
        return _session.Sign(mechanism, _privateKey, digestInfo);
    }

    public override byte[] Decrypt(byte[] data, RSAEncryptionPadding padding)
    {
        if (padding != RSAEncryptionPadding.OaepSHA256)
        {
            throw new CryptographicException(StringResources.GetString85());
        }

        // SHA-256 is used for both the OAEP hash and MGF1, with no label passed as source data;
        // every other padding was rejected above.
        ICkRsaPkcsOaepParams oaepParams = _session.Factories.MechanismParamsFactory.CreateCkRsaPkcsOaepParams(
            (ulong)CKM.CKM_SHA256,
            (ulong)CKG.CKG_MGF1_SHA256,
            (ulong)CKZ.CKZ_DATA_SPECIFIED,
            null);

        using var mechanism = _session.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_OAEP, oaepParams);
        return _session.Decrypt(mechanism, _privateKey, data);
    }

    public override RSAParameters ExportParameters(bool includePrivateParameters) =>
        throw new NotSupportedException(StringResources.GetString86());

    public override void ImportParameters(RSAParameters parameters) =>
        throw new NotSupportedException();

    // DER-encoded DigestInfo header that precedes the hash in a PKCS#1 v1.5 signature.
    private static byte[] GetDigestInfoPrefix(HashAlgorithmName hashAlgorithm)
    {
        // The name is compared exactly against each resource string. An unrecognized name throws
        // rather than signing a bare hash.
        var name = hashAlgorithm.Name;
        if (name == StringResources.GetString87())
        {
            return new byte[] { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
        }

        if (name == StringResources.GetString88())
        {
            return new byte[] { 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
        }

        if (name == StringResources.GetString89())
        {
            return new byte[] { 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };
        }

        if (name == StringResources.GetString90())
        {
            return new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };
        }

        throw new CryptographicException(StringResources.GetString91() + hashAlgorithm.Name);
    }

    private static byte[] Concat(byte[] prefix, byte[] hash)
    {
        // The result is the prefix followed by the hash, so a 3-byte prefix and a 4-byte hash give
        // 7 bytes.
        var result = new byte[prefix.Length + hash.Length];
        prefix.CopyTo(result, 0);
        hash.CopyTo(result, prefix.Length);
        return result;
    }
}
