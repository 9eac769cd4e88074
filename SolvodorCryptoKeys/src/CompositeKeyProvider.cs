namespace Solvodor.Crypto.Keys;

/// <summary>
/// Объединяет несколько провайдеров ключей в единый список.
/// </summary>
public sealed class CompositeKeyProvider : ISigningKeyProvider
{
    /// <summary>
    /// Provider order is significant: the first one listing a thumbprint wins in ListAsync, and the
    /// first one that opens it wins in OpenAsync.
    /// </summary>
    private readonly IReadOnlyList<ISigningKeyProvider> _providers;

    public CompositeKeyProvider(IEnumerable<ISigningKeyProvider> providers)
    {
        // The incoming sequence is copied once, so a lazy enumerable is not re-evaluated on every
        // call.
        _providers = providers.ToList();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<SigningCertificateInfo>> ListAsync(CancellationToken ct = default)
    {
        var all = new List<SigningCertificateInfo>();
        // Thumbprints are compared case-insensitively, so the same certificate in two providers
        // with different hex casing is listed once.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var provider in _providers)
        {
            try
            {
                foreach (var info in await provider.ListAsync(ct))
                {
                    if (seen.Add(info.Thumbprint))
                    {
                        all.Add(info);
                    }
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
            {
                // один недоступный провайдер не мешает остальным
            }
        }

        return all;
    }

    /// <inheritdoc />
    public async Task<SigningKeyHandle> OpenAsync(string thumbprint, CancellationToken ct = default)
    {
        // Collects the messages of providers that found the key but could not open it, so the
        // final error shows the real cause.
        var failures = new List<string>();

        foreach (var provider in _providers)
        {
            try
            {
                return await provider.OpenAsync(thumbprint, ct);
            }
            catch (KeyNotInProviderException)
            {
                // ключа нет в этом провайдере — идём к следующему
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
            {
                // провайдер нашёл ключ, но не смог его открыть
                // (не задан PIN токена, плохой пароль, PKCS#11-ошибка и т.п.) —
                // не глотаем это под «ключ не найден», а запоминаем причину
                failures.Add(ex.Message);
            }
        }

        // Only when every provider reported KeyNotInProviderException does the "not found" text
        // apply. Otherwise the distinct failure messages are joined, e.g. "bad PIN | bad PIN"
        // becomes "bad PIN".
        var hint = failures.Count > 0
            ? string.Join(" | ", failures.Distinct())
            : "Ключ не найден: " + thumbprint;
        throw new InvalidOperationException(hint);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(string thumbprint, CancellationToken ct = default)
    {
        foreach (var provider in _providers)
        {
            try
            {
                // Deletion is attempted in every provider, not just the first, so a thumbprint
                // held by several providers is removed from all that accept it.
                await provider.DeleteAsync(thumbprint, ct);
            }
            catch (KeyNotDeletableException)
            {
                // Any other exception except KeyNotInProviderException propagates as well, so a real
                // failure to delete is not mistaken for the key being absent.
                throw; // нельзя удалить здесь — пробрасываем сразу
            }
            catch (KeyNotInProviderException)
            {
                // ключа в этом провайдере нет — пробуем следующий
            }
        }
    }
}
