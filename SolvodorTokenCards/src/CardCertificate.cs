using System.Security.Cryptography.X509Certificates;

namespace Solvodor.Token.Cards;

/// <summary>Сертификат на карте + ключевой контейнер этого сертификата.</summary>
/// <param name="Thumbprint">SHA-1 отпечаток DER сертификата.</param>
/// <param name="Cert">Разобранный сертификат (публичный ключ, subject).</param>
/// <param name="Der">DER как записан в файле.</param>
/// <param name="ContainerLabel">Ярлык контейнера из cmapfile.</param>
/// <param name="KeyId">Объектный ID приватного ключа на карте.
/// Обмен (от контейнера): 0x4200+N · подпись: 0x4500+N.</param>
public sealed record CardCertificate
{
    /// <summary>
    /// Empty when the loaded certificate gives no thumbprint.
    /// </summary>
    public required string Thumbprint { get; init; }
    public required X509Certificate2 Cert { get; init; }
    public required byte[] Der { get; init; }
    public required string ContainerLabel { get; init; }
    /// <summary>
    /// Exchange keys are 0x4200+N and signature keys 0x4500+N; for container 3 that is 0x4203 and
    /// 0x4503.
    /// </summary>
    public required int KeyId { get; init; }
}
