/*
 * Talks to smart cards through the native PC/SC library, choosing at runtime among Windows
 * winscard entry points, a Linux binding with pointer-sized integers, and a 32-bit binding for any
 * other system such as macOS. ListReaders opens a temporary context, asks for the size of the
 * reader list, fills a buffer and splits the null-separated names. Connect must succeed before
 * Transmit: it picks a reader, keeps a context handle and a card handle in fields and caches the
 * ATR. Transmit then exchanges one APDU per call over the negotiated protocol, and Disconnect or
 * Dispose releases both handles and clears the ATR.
 */
using System.Runtime.InteropServices;

namespace Solvodor.Token.Cards.Pcsc;

/// <summary>
/// Транспорт к смарт-карте через PC/SC напрямую (без .NET-обёртки): считыватели,
/// карты и смарт-карты macOS PKI работают одинаково на Windows/Linux/macOS.
/// </summary>
public sealed class PcscTransport : IApduTransport, IDisposable
{
    /// <summary>
    /// Context handle held from a successful Connect until Disconnect; zero means none is held.
    /// </summary>
    private nint _ctx;
    /// <summary>
    /// Card handle from SCardConnect; IsConnected and Transmit test it against zero.
    /// </summary>
    private nint _card;
    /// <summary>
    /// Protocol chosen by the driver in Connect (T=0 or T=1), copied into the request header of
    /// every Transmit.
    /// </summary>
    private uint _protocol;

    /// <summary>
    /// Filled once by Connect; stays empty when not connected or when SCardStatus failed.
    /// </summary>
    public byte[] Atr { get; private set; } = [];

    public bool IsConnected => _card != 0;

    /// <summary>
    /// Convenience overload that discards the error text and keeps only the list.
    /// </summary>
    public static IReadOnlyList<string> ListReaders() => ListReaders(out _);

    /// <summary>Имена всех считывателей; <paramref name="error"/> — с чем столкнулись при неудаче.</summary>
    public static IReadOnlyList<string> ListReaders(out string error)
    {
        error = "";
        nint ctx = 0;
        try
        {
            // Each call opens its own context and the finally block releases it, so listing never
            // touches the _ctx held by Connect.
            var rc = Api.EstablishContext(ScopeUser, 0, 0, out ctx);
            if (rc != 0) { error = Describe("SCardEstablishContext", rc); return Array.Empty<string>(); }
            uint len = 0;
            // The first call passes a null buffer and only learns the needed size in len; the
            // second call fills a buffer of exactly that size.
            rc = Api.ListReaders(ctx, 0, null, ref len);
            if (rc != 0) { error = Describe("SCardListReaders", rc); return Array.Empty<string>(); }
            if (len == 0) { error = "Считыватели не подключены"; return Array.Empty<string>(); }
            var buf = new byte[len];
            rc = Api.ListReaders(ctx, 0, buf, ref len);
            if (rc != 0) { error = Describe("SCardListReaders", rc); return Array.Empty<string>(); }
            // The reply is names separated by null bytes and closed by an extra null;
            // RemoveEmptyEntries drops the empty pieces, so "A\0B\0\0" yields ["A", "B"].
            return System.Text.Encoding.UTF8.GetString(buf, 0, (int)len)
                .Split('\0', StringSplitOptions.RemoveEmptyEntries);
        }
        catch (DllNotFoundException)
        {
            // Thrown when the resolver in Api finds no PC/SC library to load.
            error = "PC/SC недоступен на этой платформе";
            return Array.Empty<string>();
        }
        catch (EntryPointNotFoundException)
        {
            error = "PC/SC библиотека без нужных функций";
            return Array.Empty<string>();
        }
        finally { if (ctx != 0) Api.ReleaseContext(ctx); }
    }

    public bool Connect(string readerMatch, out string error)
    {
        error = "";
        // Releases any previous session first, so the new handles never overwrite live ones.
        Disconnect();
        try
        {
            // Uses a separate temporary context, not the _ctx opened below.
            var readers = ListReaders();
            if (readers.Count == 0) { error = "Считыватель смарт-карт не найден"; return false; }
            // An empty readerMatch takes the first reader; otherwise the first name containing the
            // text ignoring case wins, so "acr" matches "ACS ACR39U 00".
            var name = string.IsNullOrEmpty(readerMatch)
                ? readers[0]
                : readers.FirstOrDefault(r => r.Contains(readerMatch, StringComparison.OrdinalIgnoreCase));
            if (name == null) { error = $"Считыватель «{readerMatch}» не найден"; return false; }

            // Stored in the field before connecting so Disconnect can release it if SCardConnect
            // fails.
            var rc = Api.EstablishContext(ScopeUser, 0, 0, out _ctx);
            if (rc != 0) { error = Describe("SCardEstablishContext", rc); return false; }

            // Shared mode lets other applications use the same card; passing both protocol bits
            // (0x0003) lets the driver pick either and report it in _protocol.
            rc = Api.Connect(_ctx, name, ShareShared, ProtocolT0 | ProtocolT1, out _card, out _protocol);
            // Disconnect releases the context just opened, so a failed connect leaves no handle
            // behind.
            if (rc != 0) { error = Describe("SCardConnect", rc); Disconnect(); return false; }

            // A failed status read only leaves Atr empty; Connect still reports success.
            Atr = ReadAtr();
            return true;
        }
        catch (DllNotFoundException)
        {
            error = "PC/SC недоступен на этой платформе";
            return false;
        }
        catch (Exception ex)
        {
            // Any other exception, such as a missing entry point, is reported by its message;
            // handles already stored stay until the next Disconnect.
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Returns the whole card reply including the trailing status bytes SW1 SW2, or null with error
    /// text.
    /// </summary>
    public byte[]? Transmit(byte[] apdu, out string error)
    {
        error = "";
        if (_card == 0) { error = "Карта не подключена"; return null; }

        // The send header is rebuilt per call from the cached protocol; its length field is the
        // struct size, 8 bytes for two uints.
        var pci = new ScardIoRequest
        {
            Protocol = _protocol,
            PciLength = (uint)Marshal.SizeOf<ScardIoRequest>(),
        };
        // Replies are limited to this 4096-byte buffer; recvLen carries the capacity in and the
        // received length out.
        var recv = new byte[4096];
        var recvLen = (uint)recv.Length;
        // A zero receive header tells PC/SC the caller wants no protocol information back.
        var rc = Api.Transmit(_card, ref pci, apdu, (uint)apdu.Length, 0, recv, ref recvLen);
        if (rc != 0) { error = Describe("SCardTransmit", rc); return null; }
        // A reply under two bytes cannot hold the status word, so it is rejected.
        if (recvLen < 2) { error = "Слишком короткий ответ карты"; return null; }
        // Copies only the bytes received, so recvLen 18 gives 16 data bytes plus SW1 SW2.
        return recv[..(int)recvLen];
    }

    private byte[] ReadAtr()
    {
        // 64 bytes exceeds the 33-byte maximum ATR of ISO 7816-3.
        var atr = new byte[64];
        var atrLen = (uint)atr.Length;
        var nameLen = 0u;
        var state = 0u;
        var proto = 0u;
        // The reader name is not wanted, so a null buffer with length 0 is passed; state and
        // protocol outputs are ignored.
        var rc = Api.Status(_card, null, ref nameLen, ref state, ref proto, atr, ref atrLen);
        return rc == 0 && atrLen > 0 ? atr[..(int)atrLen] : [];
    }

    public void Disconnect()
    {
        // Errors from the native calls are swallowed so Disconnect can always run from Dispose;
        // handles are zeroed so repeated calls are harmless. The card is left as it is, since other
        // applications may share it.
        if (_card != 0) { try { Api.Disconnect(_card, LeaveCard); } catch { } _card = 0; }
        if (_ctx != 0) { try { Api.ReleaseContext(_ctx); } catch { } _ctx = 0; }
        Atr = [];
    }

    /// <summary>
    /// Same as Disconnect, so disposing after a manual Disconnect does nothing more.
    /// </summary>
    public void Dispose() => Disconnect();

    /// <summary>
    /// rc arrives as a signed int, so it is reinterpreted as uint to match the hex codes; unknown
    /// codes keep the call name and print as eight hex digits, so rc -1 becomes "SCardTransmit:
    /// 0xFFFFFFFF".
    /// </summary>
    private static string Describe(string call, int rc) => (unchecked((uint)rc)) switch
    {
        0x8010000Cu => "Карта не вставлена",
        0x8010001Du => "Служба смарт-карт недоступна",
        0x8010002Eu => "Считыватели не подключены",
        0x8010006Bu => "Нет доступа к смарт-карте (на macOS нужен entitlement com.apple.security.smartcard)",
        _ => $"{call}: 0x{rc:X8}",
    };

    // ---- PC/SC API ----------------------------------------------------------

    private const uint ScopeUser = 0x0000;     // SCARD_SCOPE_USER
    private const uint ShareShared = 0x0002;   // SCARD_SHARE_SHARED
    /// <summary>
    /// T0 and T1 are bit flags combined with | in Connect.
    /// </summary>
    private const uint ProtocolT0 = 0x0001;
    private const uint ProtocolT1 = 0x0002;
    private const uint LeaveCard = 0x0000;     // не трогать карту при закрытии
    private const uint ResetCard = 0x0001;

    /// <summary>Вызовы к системному pcsc: на macOS лежит в фреймверке, на Linux — libpcsclite.</summary>
    private static class Api
    {
        /// <summary>
        /// A logical library name only; the resolver registered in the static constructor maps it
        /// to a real path per platform, while Win uses normal loading.
        /// </summary>
        private const string Unix = "pcsc";
        private const string Win = "winscard.dll";

        /// <summary>
        /// Non-Windows, non-Linux bindings: handles as 32-bit int and lengths as uint.
        /// </summary>
        [DllImport(Unix, EntryPoint = "SCardEstablishContext")]
        private static extern int UnixEstablishContext(uint scope, nint reserved1, nint reserved2, out int ctx);
        [DllImport(Unix, EntryPoint = "SCardReleaseContext")]
        private static extern int UnixReleaseContext(int ctx);
        [DllImport(Unix, EntryPoint = "SCardListReaders")]
        private static extern int UnixListReaders(int ctx, nint groups, byte[]? readers, ref uint len);
        [DllImport(Unix, EntryPoint = "SCardConnect", CharSet = CharSet.Ansi)]
        private static extern int UnixConnect(int ctx, string reader, uint share, uint protocols, out int card, out uint active);
        [DllImport(Unix, EntryPoint = "SCardDisconnect")]
        private static extern int UnixDisconnect(int card, uint disposition);
        [DllImport(Unix, EntryPoint = "SCardTransmit")]
        private static extern int UnixTransmit(int card, ref ScardIoRequest send, byte[] tx, uint txLen,
            nint recvPci, byte[] rx, ref uint rxLen);
        [DllImport(Unix, EntryPoint = "SCardStatus", CharSet = CharSet.Ansi)]
        private static extern int UnixStatus(int card, byte[]? name, ref uint nameLen, ref uint state,
            ref uint protocol, byte[] atr, ref uint atrLen);

        // pcsc-lite on Linux declares DWORD as unsigned long and the handles as long: 8 bytes on
        // 64-bit Linux, where macOS keeps them at 32 bits.
        [DllImport(Unix, EntryPoint = "SCardEstablishContext")]
        private static extern int LinuxEstablishContext(nuint scope, nint reserved1, nint reserved2, out nint ctx);
        [DllImport(Unix, EntryPoint = "SCardReleaseContext")]
        private static extern int LinuxReleaseContext(nint ctx);
        [DllImport(Unix, EntryPoint = "SCardListReaders")]
        private static extern int LinuxListReaders(nint ctx, nint groups, byte[]? readers, ref nuint len);
        [DllImport(Unix, EntryPoint = "SCardConnect", CharSet = CharSet.Ansi)]
        private static extern int LinuxConnect(nint ctx, string reader, nuint share, nuint protocols, out nint card, out nuint active);
        [DllImport(Unix, EntryPoint = "SCardDisconnect")]
        private static extern int LinuxDisconnect(nint card, nuint disposition);
        [DllImport(Unix, EntryPoint = "SCardTransmit")]
        private static extern int LinuxTransmit(nint card, ref LinuxIoRequest send, byte[] tx, nuint txLen,
            nint recvPci, byte[] rx, ref nuint rxLen);
        [DllImport(Unix, EntryPoint = "SCardStatus", CharSet = CharSet.Ansi)]
        private static extern int LinuxStatus(nint card, byte[]? name, ref nuint nameLen, ref nuint state,
            ref nuint protocol, byte[] atr, ref nuint atrLen);

        /// <summary>
        /// Windows uses the ANSI entry points where strings appear, so reader names come back one
        /// byte per character; handles are pointer-sized.
        /// </summary>
        [DllImport(Win, EntryPoint = "SCardEstablishContext")]
        private static extern int WinEstablishContext(uint scope, nint reserved1, nint reserved2, out nint ctx);
        [DllImport(Win, EntryPoint = "SCardReleaseContext")]
        private static extern int WinReleaseContext(nint ctx);
        [DllImport(Win, EntryPoint = "SCardListReadersA")]
        private static extern int WinListReaders(nint ctx, nint groups, byte[]? readers, ref uint len);
        [DllImport(Win, EntryPoint = "SCardConnectA", CharSet = CharSet.Ansi)]
        private static extern int WinConnect(nint ctx, string reader, uint share, uint protocols, out nint card, out uint active);
        [DllImport(Win, EntryPoint = "SCardDisconnect")]
        private static extern int WinDisconnect(nint card, uint disposition);
        [DllImport(Win, EntryPoint = "SCardTransmit")]
        private static extern int WinTransmit(nint card, ref ScardIoRequest send, byte[] tx, uint txLen,
            nint recvPci, byte[] rx, ref uint rxLen);
        [DllImport(Win, EntryPoint = "SCardStatusA", CharSet = CharSet.Ansi)]
        private static extern int WinStatus(nint card, byte[]? name, ref uint nameLen, ref uint state,
            ref uint protocol, byte[] atr, ref uint atrLen);

        /// <summary>
        /// Runs before the first Api call and registers the resolver for the whole assembly.
        /// </summary>
        static Api()
        {
            // macOS поставляет PC/SC фреймверком (/System/Library/Frameworks/PCSC.framework);
            // на Linux библиотека лежит в libpcsclite.
            NativeLibrary.SetDllImportResolver(typeof(Api).Assembly, (name, asm, path) =>
            {
                // Other library names, including winscard.dll, return 0 so default loading
                // applies.
                if (name != Unix) return 0;
                foreach (var candidate in OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst()
                    ? new[] { "/System/Library/Frameworks/PCSC.framework/PCSC", "PCSC.framework/PCSC", "PCSC" }
                    : new[] { "libpcsclite.so.1", "libpcsclite.so", "libpcsclite.so.0" })
                    if (NativeLibrary.TryLoad(candidate, out var handle)) return handle;
                return 0;
            });
        }

        /// <summary>
        /// Checked on every call; any platform neither Windows nor Linux falls through to the
        /// 32-bit bindings.
        /// </summary>
        private static bool Windows => OperatingSystem.IsWindows();
        private static bool Linux => OperatingSystem.IsLinux();

        /// <summary>
        /// Every wrapper takes nint handles and uint sizes, so PcscTransport never sees the
        /// per-platform widths.
        /// </summary>
        internal static int EstablishContext(uint scope, nint reserved1, nint reserved2, out nint ctx)
        {
            if (Windows) return WinEstablishContext(scope, reserved1, reserved2, out ctx);
            if (Linux) return LinuxEstablishContext(scope, reserved1, reserved2, out ctx);
            // On macOS the handle comes back as int and is widened into the shared nint field, so callers
            // keep one handle type on every platform.
            var rc = UnixEstablishContext(scope, reserved1, reserved2, out var c);
            ctx = c;
            return rc;
        }

        internal static int ReleaseContext(nint ctx)
            => Windows ? WinReleaseContext(ctx) : Linux ? LinuxReleaseContext(ctx) : UnixReleaseContext((int)ctx);

        internal static int ListReaders(nint ctx, nint groups, byte[]? readers, ref uint len)
        {
            if (Windows) return WinListReaders(ctx, groups, readers, ref len);
            if (!Linux) return UnixListReaders((int)ctx, groups, readers, ref len);
            // Widened to the 8-byte length pcsc-lite expects, then narrowed back for the caller.
            nuint n = len;
            var rc = LinuxListReaders(ctx, groups, readers, ref n);
            len = (uint)n;
            return rc;
        }

        internal static int Connect(nint ctx, string reader, uint share, uint protocols, out nint card, out uint active)
        {
            if (Windows) return WinConnect(ctx, reader, share, protocols, out card, out active);
            if (Linux)
            {
                var lrc = LinuxConnect(ctx, reader, share, protocols, out card, out var a);
                // Narrowed back to uint for the caller.
                active = (uint)a;
                return lrc;
            }
            var rc = UnixConnect((int)ctx, reader, share, protocols, out var c, out active);
            card = c;
            return rc;
        }

        internal static int Disconnect(nint card, uint disposition)
            => Windows ? WinDisconnect(card, disposition) : Linux ? LinuxDisconnect(card, disposition) : UnixDisconnect((int)card, disposition);

        internal static int Transmit(nint card, ref ScardIoRequest send, byte[] tx, uint txLen,
            nint recvPci, byte[] rx, ref uint rxLen)
        {
            if (Windows) return WinTransmit(card, ref send, tx, txLen, recvPci, rx, ref rxLen);
            if (!Linux) return UnixTransmit((int)card, ref send, tx, txLen, recvPci, rx, ref rxLen);
            // Linux gets its own header with nuint fields, 16 bytes on 64-bit; only Protocol is
            // taken from the caller's header.
            var pci = new LinuxIoRequest { Protocol = send.Protocol, PciLength = (nuint)Marshal.SizeOf<LinuxIoRequest>() };
            nuint n = rxLen;
            var rc = LinuxTransmit(card, ref pci, tx, txLen, recvPci, rx, ref n);
            rxLen = (uint)n;
            return rc;
        }

        internal static int Status(nint card, byte[]? name, ref uint nameLen, ref uint state,
            ref uint protocol, byte[] atr, ref uint atrLen)
        {
            if (Windows) return WinStatus(card, name, ref nameLen, ref state, ref protocol, atr, ref atrLen);
            if (!Linux) return UnixStatus((int)card, name, ref nameLen, ref state, ref protocol, atr, ref atrLen);
            // All four in/out values are widened for the call and narrowed back afterwards in one
            // tuple assignment.
            nuint n = nameLen, s = state, p = protocol, a = atrLen;
            var rc = LinuxStatus(card, name, ref n, ref s, ref p, atr, ref a);
            (nameLen, state, protocol, atrLen) = ((uint)n, (uint)s, (uint)p, (uint)a);
            return rc;
        }
    }

    /// <summary>
    /// Send header layout used for Windows and the 32-bit bindings: two 32-bit fields, laid out in
    /// order.
    /// </summary>
    private struct ScardIoRequest
    {
        public uint Protocol;
        public uint PciLength;
    }

    /// <summary>SCARD_IO_REQUEST of pcsc-lite on Linux: both fields unsigned long.</summary>
    private struct LinuxIoRequest
    {
        public nuint Protocol;
        public nuint PciLength;
    }
}
