using System.Collections.Generic;

namespace Solvodor.Token.Cards;

/// <summary>
/// Транспорт APDU-команд к карте: бизнес-логика mToken/ePass отдаёт APDU-команды,
/// реализация отправляет их карте.
/// </summary>
public interface IApduTransport
{
    /// <summary>Возвращает ответ карты (данные + SW) или null при ошибке транспорта.</summary>
    byte[]? Transmit(byte[] apdu, out string? error);
}

/// <summary>
/// Токен с RSA-ключами: хранит сертификаты и приватные ключи, подписывает и расшифровывает.
/// </summary>
public interface ITokenCard
{
    /// <summary>
    /// Display name of the card type.
    /// </summary>
    string Name { get; }

    /// <summary>Для карт со своим пространством имён файлов (ePass) — выбор приложения; mToken no-op.</summary>
    bool Connect(out string error);

    /// <summary>Сертификаты с keyId приватного ключа для обмена и для подписи.</summary>
    IReadOnlyList<CardCertificate> ListCertificates();

    /// <summary>Подпись готового хэша приватным ключом keyId.</summary>
    byte[] Sign(byte[] hash, string algo, string pin, int keyId);

    /// <summary>Расшифровка: padding = <see cref="RsaPadding.Oaep"/> или <see cref="RsaPadding.Pkcs1"/>.</summary>
    byte[] Decrypt(byte[] cipher, string padding, string pin, int keyId);
}
