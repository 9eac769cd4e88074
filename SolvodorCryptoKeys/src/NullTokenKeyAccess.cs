namespace Solvodor.Crypto.Keys;

/// <summary>
/// Заглушка: провайдер токенов в этой сборке не предусмотрен.
/// </summary>
public sealed class NullTokenKeyAccess : ITokenKeyAccess
{
    /// <inheritdoc />
    public bool Supported => false;

    /// <inheritdoc />
    public bool RequiresPin => false;

    /// <inheritdoc />
    public void SetPin(string pin)
    {
        // токены в этой сборке не поддерживаются — PIN некуда задать
    }
}
