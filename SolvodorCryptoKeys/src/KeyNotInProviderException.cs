namespace Solvodor.Crypto.Keys;

/// <summary>
/// Ключ не найден в этом провайдере. Выбрасывается провайдером; CompositeKeyProvider
/// считает только его признаком отсутствия ключа — причины всех остальных исключений
/// (ошибка PIN, ошибка токена) попадают в итоговое сообщение, чтобы пользователь видел
/// реальную причину.
/// </summary>
public sealed class KeyNotInProviderException : Exception
{
    /// <summary>
    /// Only this exception type means "look in the next provider". Throwing another type for a
    /// missing key would surface it as an open error.
    /// </summary>
    public KeyNotInProviderException(string message) : base(message)
    {
    }
}

/// <summary>
/// Ключ найден, но удаление для него неприменимо (ключ токена/аппаратного хранилища).
/// </summary>
public sealed class KeyNotDeletableException : Exception
{
    /// <summary>
    /// CompositeKeyProvider rethrows this one immediately and stops trying later providers.
    /// </summary>
    public KeyNotDeletableException(string message) : base(message)
    {
    }
}
