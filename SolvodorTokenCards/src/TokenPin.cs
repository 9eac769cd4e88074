using System;

namespace Solvodor.Token.Cards;

/// <summary>
/// PIN-код карты для подписи и расшифровки.
///
/// Карта принимает PIN однобайтовой строкой: символы ASCII передаются как есть,
/// кириллица — в кодировке CP1251. Прочие символы не поддерживаются.
/// </summary>
internal static class TokenPin
{
    /// <summary>Однобайтовое представление PIN (ASCII / CP1251).</summary>
    public static byte[] Bytes(string pin)
    {
        // One byte per char, so the byte length equals the PIN length.
        var bytes = new byte[pin.Length];
        for (var i = 0; i < pin.Length; i++)
        {
            // Any char outside the map throws, so an unsupported PIN never reaches the card.
            bytes[i] = Map(pin[i]) is { } b ? b
                : throw new InvalidOperationException($"Символ «{pin[i]}» не поддерживается в PIN-коде токена");
        }
        return bytes;
    }

    /// <summary>
    /// Example: 'А' U+0410 maps to 0xC0, 'я' U+044F to 0xFF; Ё and ё sit outside that range and are
    /// listed apart.
    /// </summary>
    static byte? Map(char c) => c switch
    {
        <= '\u007F' => (byte)c,                                  // ASCII: как есть
        >= '\u0410' and <= '\u044F' => (byte)(c - '\u0410' + 0xC0),   // А..я → CP1251
        '\u0401' => (byte)0xA8,                                  // Ё
        '\u0451' => (byte)0xB8,                                  // ё
        _ => null,
    };
}
