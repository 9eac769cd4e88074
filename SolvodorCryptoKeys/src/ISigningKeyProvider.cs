using System.Security.Cryptography.X509Certificates;

namespace Solvodor.Crypto.Keys;

/// <summary>
/// Загрузка PKCS#12-файла в провайдер (только файловый фоллбэк).
/// </summary>
public interface IKeyImport
{
    /// <summary>Прочитать PKCS#12.</summary>
    Task<SigningCertificateInfo> ImportPfxAsync(byte[] pfx, string password, CancellationToken ct = default);
}

/// <summary>
/// Генерация нового ключа прямо в хранилище.
/// </summary>
public interface IKeyEnrollment
{
    /// <summary>Генерация доступна.</summary>
    bool Supported { get; }

    /// <summary>Сгенерировать ключ и самоподписанный сертификат.</summary>
    Task<SigningCertificateInfo> GenerateAsync(string subjectCn, CancellationToken ct = default);
}

/// <summary>
/// Копирование ключа из системного хранилища в аппаратное.
/// </summary>
public interface ISystemKeyAccess
{
    /// <summary>Копирование из системного хранилища поддерживается.</summary>
    bool Supported { get; }

    /// <summary>Скопировать закрытый ключ из системного хранилища в аппаратное.</summary>
    Task<bool> AddFromSystemAsync(CancellationToken ct = default);

    /// <summary>Перечисление ключей системного хранилища поддерживается.</summary>
    bool CanListSystemCerts => false;

    /// <summary>Перечислить ключи в системном (не аппаратном) хранилище секретов.</summary>
    Task<IReadOnlyList<SigningCertificateInfo>> ListSystemCertsAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<SigningCertificateInfo>>(Array.Empty<SigningCertificateInfo>());

    /// <summary>
    /// Выдать доступ к ключу системного хранилища.
    /// </summary>
    Task<bool> GrantAsync(string thumbprint, CancellationToken ct = default)
        => Task.FromResult(false);
}

/// <summary>
/// Провайдер ключей подписи.
/// </summary>
public interface ISigningKeyProvider
{
    /// <summary>Перечислить сертификаты с пригодными для подписи ключами.</summary>
    Task<IReadOnlyList<SigningCertificateInfo>> ListAsync(CancellationToken ct = default);

    /// <summary>
    /// Открыть ключ для подписи.
    /// </summary>
    Task<SigningKeyHandle> OpenAsync(string thumbprint, CancellationToken ct = default);

    /// <summary>Удалить ключ из хранилища провайдера.</summary>
    Task DeleteAsync(string thumbprint, CancellationToken ct = default);
}

/// <summary>
/// Провайдер, открывающий ключи на токенах.
/// </summary>
public interface ITokenKeyAccess
{
    /// <summary>Доступ к токенам поддерживается.</summary>
    bool Supported { get; }

    /// <summary>Открытие ключа требует PIN токена.</summary>
    bool RequiresPin { get; }

    /// <summary>Передать PIN токена провайдеру, прежде чем открыть ключ.</summary>
    void SetPin(string pin);
}
