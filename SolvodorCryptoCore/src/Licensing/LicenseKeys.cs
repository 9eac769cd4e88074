namespace Solvodor.Crypto.Core.Licensing;

/// <summary>
/// Публичные ключи подписи лицензий (RSA-2048, верификация PSS-SHA256). Приватный ключ k1
/// в сборку не входит.
/// Чтобы добавить/заменить ключ — расширить Builtin.
/// </summary>
public static class LicenseKeys
{
    /// <summary>
    /// Only the verifying half is shipped here. Builtin builds a new dictionary on each read, so
    /// changes made by a caller do not persist.
    /// </summary>
    public const string K1Pem = """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAprFkh71fJoq4RYpf7AhwC7s24fOANJGZ
        VsghhejLnMdRInABP4dzvZZAoWCib1yDle3+ovmRayMGM8v1iJtn6QNnBrIWNChuEBLTB0dLhEqn
        P1XwXKVgYLl3vfcxyyj9k5Ds7ptqH1N2rQ7XoxMRJV2pIlGZ8iLqwIt9SI3sDfL+wAtFxHpikgx8
        VNC0DgCxGM9GVuAdi8vtdwOCX4/m8xUzE2w2H9B0HQVp6MWyRtHVc33V2M3WuUA21Ct/32kFEnmo
        BzOoI+BoqpP39NmBIJ0+IKfdj0m6pUNL9tKcnqo2K5Mdf9dZ82XtLWKxloIQ0NMq+T1PRTiso1Su
        d9nZSQIDAQAB
        -----END PUBLIC KEY-----
        """;

    /// <summary>Встроенные ключи (зашиты в сборку). Можно переопределить через ILicenseKeyProvider.</summary>
    public static IReadOnlyDictionary<string, string> Builtin => new Dictionary<string, string>
    {
        ["k1"] = K1Pem,
    };
}
