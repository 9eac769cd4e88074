namespace Solvodor.Crypto.Keys;

/// <summary>
/// Заглушка: системный доступ в этой сборке не предусмотрен.
/// </summary>
public sealed class NullSystemKeyAccess : ISystemKeyAccess
{
    /// <inheritdoc />
    public bool Supported => false;

    /// <inheritdoc />
    public Task<bool> AddFromSystemAsync(CancellationToken ct = default) => Task.FromResult(false);
}
