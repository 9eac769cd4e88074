// Stand-in for iText (kernel: PDF document, page, canvas, geometry, colours, fonts): only what 002's
// PdfStampService/PadesSignatureService call; reading, writing and font embedding are done by PDFsharp 6.2.4.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Sharp = PdfSharp.Pdf;

namespace iText.Kernel.Pdf
{
    public sealed class PdfReader(Stream stream) : IDisposable
    {
        internal readonly byte[] Bytes = ReadAll(stream);
        private static byte[] ReadAll(Stream s) { using var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray(); }
        internal Sharp.PdfDocument Open(Sharp.IO.PdfDocumentOpenMode mode) => Sharp.IO.PdfReader.Open(new MemoryStream(Bytes), mode);
        public void Dispose() { }
    }

    public sealed class PdfWriter(Stream stream) : IDisposable
    {
        internal Stream Stream => stream;
        /// <summary>
        /// Only flushes, so the stream stays open, and PdfDocument.Dispose never calls it; in
        /// iText, closing the document closes its PdfWriter, and by default that closes the
        /// writer's stream too.
        /// </summary>
        public void Dispose() => stream.Flush();
    }

    // PdfSigner always writes an incremental update (append mode); PdfDocument with a writer writes one in append
    // mode, else rewrites the file.
    public sealed class StampingProperties
    {
        internal bool Append;
        public StampingProperties UseAppendMode() { Append = true; return this; }
    }

    public sealed class PdfDocument : IDisposable
    {
        internal readonly PdfReader Reader;
        internal readonly Sharp.PdfDocument Doc;
        internal readonly List<Canvas.PdfCanvas> Canvases = [];
        internal readonly Dictionary<Font.PdfFont, Sharp.PdfItem> Type1Fonts = [];
        private readonly PdfWriter? _writer;
        private readonly Dictionary<int, byte[]>? _read;   // append mode: each object as read

        public PdfDocument(PdfReader reader) { Reader = reader; Doc = reader.Open(Sharp.IO.PdfDocumentOpenMode.Import); }

        // Without append mode PDFsharp writes the whole document anew on Dispose. In append mode the file is opened as
        // PdfSigner opens it (Import keeps the object numbers, IDs and dates; Modify renews them all), then marked
        // changeable, and Dispose writes an update.
        public PdfDocument(PdfReader reader, PdfWriter writer, StampingProperties properties)
        {
            Reader = reader; _writer = writer;
            Doc = reader.Open(properties.Append ? Sharp.IO.PdfDocumentOpenMode.Import : Sharp.IO.PdfDocumentOpenMode.Modify);
            if (!properties.Append) return;
            _read = Doc.Internals.GetAllObjects().ToDictionary(Sharp.Advanced.PdfInternals.GetObjectNumber, Bytes);
            typeof(Sharp.PdfDocument).GetField("_openMode", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(Doc, Sharp.IO.PdfDocumentOpenMode.Modify);
        }

        public PdfPage GetFirstPage() => new(this, Doc.Pages[0]);

        public void Dispose()
        {
            if (_writer is null) return;
            foreach (var c in Canvases) c.Flush();
            if (_read is null) Doc.Save(_writer.Stream, false);
            else WriteUpdate(_writer.Stream, _read);
        }

        private byte[] Bytes(Sharp.PdfObject o) { var ms = new MemoryStream(); Doc.Internals.WriteObject(ms, o); return ms.ToArray(); }

        // The original bytes, then the reachable objects that are new or changed, their xref section and a trailer
        // that points back to the previous one: earlier signatures keep covering the bytes they signed.
        private void WriteUpdate(Stream output, Dictionary<int, byte[]> read)
        {
            // PDFsharp completes the fonts (subset, widths) only when it saves; the update needs them complete too.
            var fonts = typeof(Sharp.PdfDocument).GetProperty("FontTable", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Doc)!;
            fonts.GetType().GetMethod("PrepareForSave", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(fonts, null);

            var src = Reader.Bytes;
            var text = Encoding.Latin1.GetString(src);
            var prevXref = long.Parse(Regex.Match(text, @"startxref\s+(\d+)", RegexOptions.RightToLeft).Groups[1].Value);
            var trailer = text[(int)prevXref..];
            var t = trailer.IndexOf("trailer", StringComparison.Ordinal);
            if (t >= 0) trailer = trailer[t..];
            string Find(string pattern) => Regex.Match(trailer, pattern) is { Success: true } m ? m.Value : "";

            var ms = new MemoryStream();
            ms.Write(src);
            if (src[^1] != '\n') ms.WriteByte((byte)'\n');
            var xref = new SortedDictionary<int, (long Offset, int Gen)>();
            foreach (var o in Doc.Internals.GetClosure(Doc.Internals.Catalog))
            {
                var bytes = Bytes(o);
                int num = Sharp.Advanced.PdfInternals.GetObjectNumber(o);
                if (read.TryGetValue(num, out var old) && old.AsSpan().SequenceEqual(bytes)) continue;
                xref[num] = (ms.Position, Sharp.Advanced.PdfInternals.GenerationNumber(o));
                ms.Write(bytes);
            }
            long xrefPos = ms.Position;
            var sb = new StringBuilder("xref\n");
            foreach (var (num, (off, gen)) in xref) sb.Append($"{num} 1\n{off:D10} {gen:D5} n\r\n");
            var catalog = Doc.Internals.Catalog.Reference!;
            int size = Math.Max(Doc.Internals.GetAllObjects().Max(Sharp.Advanced.PdfInternals.GetObjectNumber) + 1,
                int.TryParse(Regex.Match(trailer, @"/Size\s+(\d+)").Groups[1].Value, out var n) ? n : 0);
            sb.Append($"trailer\n<</Size {size}/Root {catalog.ObjectNumber} {catalog.GenerationNumber} R")
              .Append(Find(@"/Info\s+\d+\s+\d+\s+R")).Append(Find(@"/ID\s*\[\s*<[0-9A-Fa-f]*>\s*<[0-9A-Fa-f]*>\s*\]"))
              .Append($"/Prev {prevXref}>>\nstartxref\n{xrefPos}\n%%EOF\n");
            ms.Write(Encoding.Latin1.GetBytes(sb.ToString()));
            output.Write(ms.ToArray());
        }
    }

    public sealed class PdfPage
    {
        internal readonly PdfDocument Owner;
        internal readonly Sharp.PdfPage Page;
        internal PdfPage(PdfDocument owner, Sharp.PdfPage page) { Owner = owner; Page = page; }

        public Geom.Rectangle GetPageSizeWithRotation()
        {
            var b = Page.MediaBox;
            return Page.Rotate % 180 == 0
                ? new((float)b.X1, (float)b.Y1, (float)b.Width, (float)b.Height)
                : new((float)b.Y1, (float)b.X1, (float)b.Height, (float)b.Width);
        }

        // Puts the font in the page's /Resources and gives its resource name plus the text as a string operand.
        internal (string Name, string Operand) UseFont(Font.PdfFont font, string text)
        {
            var (fontRef, operand) = font.Encode(Owner, text);
            var res = Page.Resources;
            var fonts = res.Elements.GetDictionary("/Font");
            if (fonts is null) res.Elements["/Font"] = fonts = new Sharp.PdfDictionary(Owner.Doc);
            var name = "/SF" + ((Sharp.Advanced.PdfReference)fontRef).ObjectNumber;
            fonts.Elements[name] = fontRef;
            return (name, operand);
        }
    }

    public sealed class PdfName
    {
        public static readonly PdfName Contents = new("/Contents");
        internal readonly string Key;
        private PdfName(string key) => Key = key;
    }

    public sealed class PdfString(byte[] value)
    {
        public byte[] GetValueBytes() => value;
    }

    public sealed class PdfDictionary
    {
        private readonly Sharp.PdfDictionary _dict;
        internal PdfDictionary(Sharp.PdfDictionary dict) => _dict = dict;

        // PDFsharp keeps a hex string's bytes one per char (CMS never starts with a UTF-16 BOM), so Latin-1 gives them back.
        public PdfString? GetAsString(PdfName key)
            => _dict.Elements[key.Key] is Sharp.PdfString s ? new PdfString(Encoding.Latin1.GetBytes(s.Value)) : null;
    }
}

namespace iText.Kernel.Geom
{
    public sealed class Rectangle
    {
        private readonly float _right, _bottom;
        internal Rectangle(float x, float y, float width, float height) { _right = x + width; _bottom = y; }
        public float GetRight() => _right;
        public float GetBottom() => _bottom;
    }
}

namespace iText.Kernel.Colors
{
    public abstract class Color
    {
        internal readonly string Rgb;
        private protected Color(float r, float g, float b) => Rgb = string.Create(CultureInfo.InvariantCulture, $"{r:0.####} {g:0.####} {b:0.####}");
    }

    public sealed class DeviceRgb(float r, float g, float b) : Color(r, g, b);

    public static class ColorConstants
    {
        public static readonly Color WHITE = new DeviceRgb(1f, 1f, 1f);
    }
}

namespace iText.IO.Font
{
    public static class PdfEncodings { public const string IDENTITY_H = "Identity-H"; }
}

namespace iText.IO.Font.Constants
{
    public static class StandardFonts { public const string HELVETICA = "Helvetica"; }
}

namespace iText.Kernel.Font
{
    public sealed class PdfFont
    {
        private readonly XFont? _ttf;        // embedded TrueType (Identity-H, subset by PDFsharp)
        private readonly string? _standard;  // one of the 14 standard fonts, not embedded
        internal PdfFont(XFont? ttf, string? standard) { _ttf = ttf; _standard = standard; }

        internal (Sharp.PdfItem FontRef, string Operand) Encode(Pdf.PdfDocument owner, string text)
        {
            var doc = owner.Doc;
            if (_ttf is null)
            {
                if (!owner.Type1Fonts.TryGetValue(this, out var r))
                {
                    var d = new Sharp.PdfDictionary(doc);
                    d.Elements["/Type"] = new Sharp.PdfName("/Font");
                    d.Elements["/Subtype"] = new Sharp.PdfName("/Type1");
                    d.Elements["/BaseFont"] = new Sharp.PdfName("/" + _standard);
                    d.Elements["/Encoding"] = new Sharp.PdfName("/WinAnsiEncoding");
                    doc.Internals.AddObject(d);
                    owner.Type1Fonts[this] = r = d.Reference!;
                }
                var lit = new StringBuilder("(");
                foreach (var ch in text) lit.Append(ch is '(' or ')' or '\\' ? "\\" + ch : ch > 255 ? "?" : ch.ToString());
                return (r, lit.Append(')').ToString());
            }
            // PDFsharp encodes (glyph ids) and subsets the font only through its own drawing, so the text is drawn
            // on a scratch page: the glyph string and the font object it made are taken, the page is dropped.
            var scratch = doc.AddPage();
            string content;
            using (var g = XGraphics.FromPdfPage(scratch))
            {
                g.DrawString(text, _ttf, XBrushes.Black, 0, 0);
                content = g.Internals.ContentStringBuilder!.ToString();
            }
            var fontRef = scratch.Resources.Elements.GetDictionary("/Font")!.Elements.Values.First()!;
            doc.Pages.Remove(scratch);
            var hex = Regex.Replace(string.Concat(Regex.Matches(content, @"<([0-9A-Fa-f\s]*)>").Select(m => m.Groups[1].Value)), @"\s", "");
            return (fontRef, "<" + hex + ">");
        }
    }

    public static class PdfFontFactory
    {
        public enum EmbeddingStrategy { PREFER_EMBEDDED }

        private sealed class Resolver : IFontResolver
        {
            internal static readonly ConcurrentDictionary<string, byte[]> Files = new();
            public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
                => Files.ContainsKey(familyName) ? new FontResolverInfo(familyName) : null;
            public byte[]? GetFont(string faceName) => Files.GetValueOrDefault(faceName);
        }

        static PdfFontFactory() { GlobalFontSettings.FontResolver ??= new Resolver(); }

        /// <summary>
        /// Any string is taken as a standard font name and written as an unembedded Type1 font with
        /// WinAnsiEncoding; iText also accepts a font file path here and loads that file.
        /// </summary>
        public static PdfFont CreateFont(string fontProgram) => new(null, fontProgram);

        // The font file's path is its family name for the resolver.
        public static PdfFont CreateFont(string path, string encoding, EmbeddingStrategy strategy)
        {
            Resolver.Files[path] = File.ReadAllBytes(path);
            // The encoding and strategy arguments are ignored, and the file is always embedded as
            // a Unicode font. iText applies the encoding and embedding strategy it is given.
            return new(new XFont(path, 10, XFontStyleEx.Regular, new XPdfFontOptions(Sharp.PdfFontEncoding.Unicode)), null);
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    using iText.Kernel.Colors;
    using iText.Kernel.Font;

    // Collects content-stream operators; PdfDocument.Dispose appends them to the page, old content wrapped in q/Q.
    public sealed class PdfCanvas
    {
        private readonly PdfPage _page;
        private readonly StringBuilder _ops = new();
        private PdfFont? _font;
        private float _fontSize;

        public PdfCanvas(PdfPage page) { _page = page; page.Owner.Canvases.Add(this); }

        private static string N(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);
        private PdfCanvas Op(string op) { _ops.Append(op).Append('\n'); return this; }
        private PdfCanvas Op(string op, params double[] args) => Op(string.Join(' ', args.Select(N)) + " " + op);

        public PdfCanvas SaveState() => Op("q");
        public PdfCanvas RestoreState() => Op("Q");
        public PdfCanvas BeginText() => Op("BT");
        public PdfCanvas EndText() => Op("ET");
        // Tf is written with the text, when the font's resource name is known.
        public PdfCanvas SetFontAndSize(PdfFont font, float size) { _font = font; _fontSize = size; return this; }
        public PdfCanvas SetTextRenderingMode(int mode) => Op("Tr", mode);
        public PdfCanvas SetTextMatrix(float x, float y) => Op("Tm", 1, 0, 0, 1, x, y);
        public PdfCanvas ShowText(string text)
        {
            var (name, operand) = _page.UseFont(_font ?? throw new InvalidOperationException("No font set"), text);
            return Op($"{name} {N(_fontSize)} Tf {operand} Tj");
        }
        public PdfCanvas SetFillColor(Color c) => Op(c.Rgb + " rg");
        public PdfCanvas SetStrokeColor(Color c) => Op(c.Rgb + " RG");
        public PdfCanvas SetLineWidth(float w) => Op("w", w);
        public PdfCanvas SetLineCapStyle(int style) => Op("J", style);
        public PdfCanvas SetLineJoinStyle(int style) => Op("j", style);
        public PdfCanvas MoveTo(double x, double y) => Op("m", x, y);
        public PdfCanvas LineTo(double x, double y) => Op("l", x, y);
        public PdfCanvas CurveTo(double x1, double y1, double x2, double y2, double x3, double y3) => Op("c", x1, y1, x2, y2, x3, y3);
        public PdfCanvas ClosePath() => Op("h");
        public PdfCanvas Stroke() => Op("S");
        public PdfCanvas ClosePathStroke() => Op("s");
        public PdfCanvas Fill() => Op("f");

        public PdfCanvas RoundRectangle(double x, double y, double w, double h, double r)
        {
            double b = r * 0.4477152;   // r·(1 − 0.5522848): control points of a quarter circle
            return MoveTo(x + r, y).LineTo(x + w - r, y).CurveTo(x + w - b, y, x + w, y + b, x + w, y + r)
                .LineTo(x + w, y + h - r).CurveTo(x + w, y + h - b, x + w - b, y + h, x + w - r, y + h)
                .LineTo(x + r, y + h).CurveTo(x + b, y + h, x, y + h - b, x, y + h - r)
                .LineTo(x, y + r).CurveTo(x, y + b, x + b, y, x + r, y).ClosePath();
        }

        internal void Flush()
        {
            var contents = _page.Page.Contents;
            contents.PrependContent().CreateStream("q\n"u8.ToArray());
            contents.AppendContent().CreateStream(Encoding.Latin1.GetBytes("Q\n" + _ops));
        }
    }
}
