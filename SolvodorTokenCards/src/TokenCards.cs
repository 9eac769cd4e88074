/*
 * Picks a card implementation by the start of the card's ATR. The mToken prefix gives MTokenCard
 * wrapped in an adapter that exposes ITokenCard, the ePass prefix gives EPass2003Card, and any
 * other ATR gives null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Solvodor.Token.Cards;

public static class TokenCards
{
    static readonly byte[] MTokenAtr =
    {
        0x3B, 0x9F, 0x11, 0x81, 0x31, 0xFE, 0x9F, 0x00,
        0x6A, 0x6D, 0x54, 0x6F, 0x6B, 0x65, 0x6E, // jmToken
    };
    static readonly byte[] EPassAtr =
    {
        0x3B, 0x9F, 0x95, 0x81, 0x31, 0xFE, 0x9F, 0x00,
        0x66, 0x46, 0x53, // fFS
    };

    /// <summary>
    /// Only leading bytes are compared, so a longer ATR with the right prefix still matches.
    /// </summary>
    public static ITokenCard? ForAtr(byte[] atr, IApduTransport transport, System.Action<string>? log = null)
    {
        if (Starts(atr, MTokenAtr))
            return new MTokenCardAdapter(new MTokenCard(transport, log));
        if (Starts(atr, EPassAtr))
            return new EPass2003Card(transport, log);
        return null;
    }

    /// <summary>
    /// An ATR shorter than the prefix never matches.
    /// </summary>
    static bool Starts(byte[] atr, byte[] prefix)
        => atr.Length >= prefix.Length && atr.Take(prefix.Length).SequenceEqual(prefix);

    /// <summary>Обёртка над MTokenCard под общий интерфейс.</summary>
    sealed class MTokenCardAdapter : ITokenCard
    {
        readonly MTokenCard _card;
        public MTokenCardAdapter(MTokenCard card) => _card = card;

        public string Name => "mToken CryptoID";
        /// <summary>
        /// Always succeeds with an empty error, since MTokenCard selects its application itself
        /// inside each operation.
        /// </summary>
        public bool Connect(out string error) { error = ""; return true; }
        public IReadOnlyList<CardCertificate> ListCertificates() => _card.ListCertificates();
        public byte[] Sign(byte[] hash, string algo, string pin, int keyId) => _card.Sign(hash, algo, pin, keyId);
        public byte[] Decrypt(byte[] cipher, string padding, string pin, int keyId) => _card.Decrypt(cipher, padding, pin, keyId);
    }
}
