using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Solvodor.Crypto.Keys;

/// <summary>
/// Сертификат из провайдера с признаком защиты входом.
/// </summary>
public sealed record SigningCertificateInfo
{
    /// <summary>Отпечаток, идентификатор в рамках провайдера.</summary>
    public required string Thumbprint { get; init; }

    /// <summary>Субъект сертификата.</summary>
    public required string Subject { get; init; }

    /// <summary>Издатель сертификата.</summary>
    public required string Issuer { get; init; }

    /// <summary>Начало срока действия.</summary>
    public required DateTime NotBefore { get; init; }

    /// <summary>Окончание срока действия.</summary>
    public required DateTime NotAfter { get; init; }

    /// <summary>Алгоритм ключа.</summary>
    public string KeyAlgorithm { get; init; } = "";

    /// <summary>Размер ключа в битах.</summary>
    public int KeySize { get; init; }

    /// <summary>Открытие ключа потребует ввода PIN.</summary>
    public bool RequiresPin { get; init; }

    /// <summary>DER-представление сертификата.</summary>
    public byte[] RawData { get; init; } = Array.Empty<byte>();
}

/// <summary>
/// RSA-ключ из внешнего провайдера с освобождением нативных ресурсов.
/// </summary>
public sealed class SigningKeyHandle : IDisposable
{
    /// <summary>
    /// Ownership of both objects passes to the handle. Dispose releases the private key and the
    /// certificate.
    /// </summary>
    public SigningKeyHandle(X509Certificate2 certificate, RSA privateKey)
    {
        Certificate = certificate;
        PrivateKey = privateKey;
    }

    /// <summary>Сертификат (публичный), удостоверяющий ключ.</summary>
    public X509Certificate2 Certificate { get; }

    /// <summary>Закрытый ключ; может быть прокси PKCS#11 или CNG.</summary>
    public RSA PrivateKey { get; }

    /// <inheritdoc />
    public void Dispose()
    {
        PrivateKey.Dispose();
        Certificate.Dispose();
    }
}
