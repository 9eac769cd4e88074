/*
 * Holds a certificate, an asymmetric key and an ownership flag for callers to read back, and on
 * disposal disposes the extra objects passed to the constructor, in their given order.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Bootstrap;

/// <summary>
/// サーバ用の暗号資源ホルダ。
/// 「証明書」と「非対称鍵」を保持し、破棄時に関連リソースを解放します。
/// </summary>
public sealed class KeyMaterialHolder : IDisposable
{
    private readonly IDisposable[]? _disposables;
    private readonly X509Certificate2? _x509;
    private readonly AsymmetricAlgorithm? _asymmetricKey;
    private readonly bool _keyOwned;

    public KeyMaterialHolder(
        X509Certificate2? x509,
        AsymmetricAlgorithm? asymmetricKey,
        bool keyOwned,
        params IDisposable[] disposables)
    {
        _disposables = disposables;
        _x509 = x509;
        _asymmetricKey = asymmetricKey;
        _keyOwned = keyOwned;
    }

    public X509Certificate2? GetCertificate() => _x509;
    public AsymmetricAlgorithm? GetAsymmetricKey() => _asymmetricKey;
    public bool IsKeyOwned() => _keyOwned;

    public void Dispose()
    {
        foreach (var d in _disposables!)
        {
            // Exceptions are swallowed so that one failing Dispose does not stop the remaining
            // objects from being disposed.
            try { d.Dispose(); } catch { /* ignore */ }
        }
    }
}
