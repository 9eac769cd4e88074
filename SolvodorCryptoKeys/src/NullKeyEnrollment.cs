namespace Solvodor.Crypto.Keys;

/// <summary>
/// Заглушка: генерация недоступна, пока не настроен провайдер хранилища.
/// </summary>
public sealed class NullKeyEnrollment : IKeyEnrollment
{
    /// <inheritdoc />
    public bool Supported => false;

    /// <inheritdoc />
    public Task<SigningCertificateInfo> GenerateAsync(string subjectCn, CancellationToken ct = default)
        => throw new NotSupportedException("Аппаратное хранилище ключей на этой платформе не настроено");
}
