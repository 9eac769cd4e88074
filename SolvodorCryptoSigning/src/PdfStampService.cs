using System.Security.Cryptography.X509Certificates;
using iText.IO.Font;
using iText.IO.Font.Constants;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Pdf.Canvas;

namespace Solvodor.Crypto.Signing;

internal static class PdfStampService
{
    private static readonly DeviceRgb Purple = new(0.41960785f, 0.12941177f, 0.65882355f);

    // Системные шрифты (Windows, Android, macOS), перебираются по порядку; встроенный Roboto — fallback
    private static readonly string[] SystemFonts =
    [
        SysFont("arial.ttf"),
        "/system/fonts/Roboto-Regular.ttf",
        "/system/fonts/NotoSans-Regular.ttf",
        "/system/fonts/DroidSans.ttf",
        "/Library/Fonts/Arial.ttf",
        "/System/Library/Fonts/Supplemental/Arial.ttf",
    ];

    private static string? _fontPath;

    // ── Публичный API ────────────────────────────────────────────────────────

    /// <summary>
    /// Рисует штамп подписи на первую страницу документа.
    /// Вызывается ДО подписи — штамп попадает под CMS-хэш.
    /// Дописывается добавочным обновлением (append mode), так что прежние подписи документа остаются действительными.
    /// </summary>
    public static byte[] AddStamp(byte[] pdfData, X509Certificate2 cert, DateTime signingTime, bool isTsp)
    {
        var ms = new MemoryStream();
        using (var reader = new iText.Kernel.Pdf.PdfReader(new MemoryStream(pdfData)))
        using (var writer = new iText.Kernel.Pdf.PdfWriter(ms))
        using (var doc = new iText.Kernel.Pdf.PdfDocument(reader, writer,
            new iText.Kernel.Pdf.StampingProperties().UseAppendMode()))
        {
            DrawStamp(doc, cert, signingTime, isTsp);
        }
        return ms.ToArray();
    }

    // ── Отрисовка блока ──────────────────────────────────────────────────────

    private static void DrawStamp(iText.Kernel.Pdf.PdfDocument pdfDoc,
        X509Certificate2 cert, DateTime signingTime, bool isTsp)
    {
        var holder = ExtractCn(cert.Subject);
        var issued = cert.NotBefore.ToString("dd.MM.yyyy");
        var expires = cert.NotAfter.ToString("dd.MM.yyyy");
        var certId = cert.Thumbprint;
        var signDateTxt = signingTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss")
                       + (isTsp ? " (метка времени)" : "");

        string[] titleLines = IsQualifiedCert(cert)
            ? ["ДОКУМЕНТ ПОДПИСАН", "УСИЛЕННОЙ КВАЛИФИЦИРОВАННОЙ", "ЭЛЕКТРОННОЙ ПОДПИСЬЮ"]
            : ["ДОКУМЕНТ ПОДПИСАН", "ЭЛЕКТРОННОЙ ПОДПИСЬЮ"];

        // ── Геометрия ──

        // Ширина блока подобрана «в обводку»: ширина по самой длинной из строк данных —
        // строку «Сертификат:» (хэш 40 hex) либо строку «Дата подписи:» с меткой времени
        // «(метка времени)». Все строки выложены на общем левом отступе — и без переносов,
        // и с ними; длинная строка владельца переносится повисшим отступом.
        float idW = MeasureLine("Сертификат: " + certId) + 2 * Pad;
        float signDateW = MeasureLine("Дата подписи: " + signDateTxt) + 2 * Pad;
        float bw = MathF.Ceiling(MathF.Max(idW, signDateW)) + 14f;
        float logoSize = TitleFs * titleLines.Length * TitleLd + 1.715f + 1.5f;
        float innerW = bw - 2 * Pad;
        float step = BodyLd * BodyFs;

        var tFont = LoadFont();
        var ownerLines = WrapWords("Владелец: " + holder, innerW);
        float bh = (ownerLines.Count + 3 - 1) * step + BodyFs + 1f;

        var firstPage = pdfDoc.GetFirstPage();
        var mediaBox = firstPage.GetPageSizeWithRotation();
        float x = mediaBox.GetRight() - bw - Margin;
        float yBase = mediaBox.GetBottom() + Margin;
        float bodyBottom = yBase + Pad;
        float hrLine = bodyBottom + bh + 2f;
        float yTop = hrLine + 2f;
        float hh = yTop + logoSize + Pad - yBase;    // высота рамки

        var pc = new PdfCanvas(firstPage);

        void DrawText(float fs, float tx, float ty, string text, bool bold)
        {
            pc.BeginText().SetFontAndSize(tFont, fs).SetFillColor(Purple);
            if (bold)
                pc.SetTextRenderingMode(2).SetStrokeColor(Purple).SetLineWidth(fs * 0.045f);
            else
                pc.SetTextRenderingMode(0);
            pc.SetTextMatrix(tx, ty).ShowText(text).EndText();
        }

        float baseX, baseY;
        void DrawBodyLine(string text, bool bold)
        {
            DrawText(BodyFs, baseX, baseY, text, bold);
            baseY -= step;
        }

        // Рамка (углы скруглены)
        pc.SaveState()
          .SetStrokeColor(Purple).SetLineWidth(0.6f)
          .RoundRectangle(x, yBase, bw, hh, Radius)
          .Stroke()
          .RestoreState();

        // Логотип (Pad — левый отступ логотипа и заголовка от рамки)
        DrawLogo(pc, x + Pad, yTop, logoSize, Purple);

        // Заголовок справа от логотипа
        float titleX = x + Pad + logoSize + 3f;      // 3f — промежуток логотипа и заголовка
        const float titleLineStep = TitleFs * TitleLd;
        float ty = yTop + logoSize - TitleFs;
        foreach (var line in titleLines)
        {
            DrawText(TitleFs, titleX, ty, line, true);
            ty -= titleLineStep;
        }

        // Разделительная линия
        pc.SaveState()
          .SetStrokeColor(Purple).SetLineWidth(0.3f)
          .MoveTo(x + Pad, hrLine).LineTo(x + bw - Pad, hrLine)
          .Stroke()
          .RestoreState();

        // Тело (верхний отступ — 0.75 кегля от верхней границы области текста)
        const float firstMarginTop = BodyFs * 0.75f;
        baseX = x + Pad;
        baseY = bodyBottom + bh - firstMarginTop;

        foreach (var line in ownerLines) DrawBodyLine(line, true);
        DrawBodyLine("Сертификат: " + certId, false);
        DrawBodyLine("Действителен: с " + issued + " по " + expires, false);
        DrawBodyLine("Дата подписи: " + signDateTxt, false);
    }

    /// <summary>Разбивает строку по словам так, чтобы ни одна строка не превышала maxWidth.</summary>
    private static List<string> WrapWords(string text, float maxWidth)
    {
        var lines = new List<string>();
        var words = text.Split(' ');
        var sb = new System.Text.StringBuilder();
        foreach (var w in words)
        {
            var candidate = sb.Length == 0 ? w : sb + " " + w;
            if (sb.Length > 0 && MeasureLine(candidate) > maxWidth)
            {
                lines.Add(sb.ToString());
                // Перенос на повисший отступ (4 пробела) — иначе текст
                // прилипает к левому краю штампа без визуального признака переноса.
                sb.Clear().Append("    ").Append(w);
            }
            else
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(w);
            }
        }
        if (sb.Length > 0) lines.Add(sb.ToString());
        return lines.Count > 0 ? lines : [text];
    }

    // ── Логотип ──────────────────────────────────────────────────────────────

    // Щит: внешний контур и скоба замка — обводкой, тело замка — заливкой,
    // проём и язычок — белой заливкой поверх тела.
    // Внешний контур: старт M 22 23 → C (22,12)-(106,12)-(106,23) → V 63 → C 106 87 92 106 64 121 →
    //   C 36 106 22 87 22 63 → Z
    // Скоба: старт M 52 61 → V 50 → C 52 40 56 35 64 35 → C 72 35 76 40 76 50 → V 61
    // Замочек: rect x=44 y=89 w=40 h=30 rx=6,
    //   + круг cx=64 cy=71 r=5.2 (проём) + rect x=61.5 y=83.5 w=5 h=9 rx=2.5 (язычок)
    private static void DrawLogo(PdfCanvas pc, float logoX, float logoY, float size, DeviceRgb color)
    {
        float scale = size / 128f;
        // SVG (128×128, ось Y вниз) → PDF (начало внизу слева, ось Y вверх)
        float Tx(float sx) => logoX + sx * scale;
        float Ty(float sy) => logoY + (128f - sy) * scale;

        pc.SaveState()
          .SetStrokeColor(color)
          .SetFillColor(color)
          .SetLineCapStyle(1)
          .SetLineJoinStyle(1);

        // Щит — контур
        pc.SetLineWidth(Math.Max(0.5f, 3.2f * scale));
        pc.MoveTo(Tx(22), Ty(23));
        pc.CurveTo(Tx(22), Ty(12), Tx(106), Ty(12), Tx(106), Ty(23));
        pc.LineTo(Tx(106), Ty(63));
        pc.CurveTo(Tx(106), Ty(87), Tx(92), Ty(106.33f), Tx(64), Ty(121));
        pc.CurveTo(Tx(36), Ty(106.33f), Tx(22), Ty(87), Tx(22), Ty(63));
        pc.ClosePathStroke();

        // Дуга скобы замочка (поверх щита, r≈11.5)
        pc.SetLineWidth(Math.Max(0.55f, 3.8f * scale));
        pc.MoveTo(Tx(52), Ty(61));
        pc.LineTo(Tx(52), Ty(50));
        pc.CurveTo(Tx(52), Ty(40), Tx(56), Ty(35), Tx(64), Ty(35));
        pc.CurveTo(Tx(72), Ty(35), Tx(76), Ty(40), Tx(76), Ty(50));
        pc.LineTo(Tx(76), Ty(61));
        pc.Stroke();

        // Тело замочка (заливка, высота 30 SVG-пикселей)
        float bx = Tx(44), by = Ty(89);
        float bw = 40f * scale, bh = 30f * scale;
        pc.RoundRectangle(bx, by, bw, bh, 6f * scale);
        pc.Fill();

        // Проём и язычок — белой заливкой поверх тела.
        // Если тело слишком маленькое — замочек рисуется без проёма.
        if (bh > 3.5f)
        {
            pc.SetFillColor(ColorConstants.WHITE);
            AppendCircle(pc, Tx(64), Ty(71), 5.2f * scale);   // проём
            pc.Fill();
            pc.RoundRectangle(Tx(61.5f), Ty(83.5f), 5f * scale, 9f * scale, 2.5f * scale);   // язычок
            pc.Fill();
        }

        pc.RestoreState();
    }

    // 4-арочная аппроксимация окружности/овала (k = 0.5522847)
    private static void AppendCircle(PdfCanvas pc, float cx, float cy, float r)
    {
        pc.MoveTo(cx + r, cy)
          .CurveTo(cx + r, cy + 0.5522847f * r, cx + 0.5522847f * r, cy + r, cx, cy + r)
          .CurveTo(cx - 0.5522847f * r, cy + r, cx - r, cy + 0.5522847f * r, cx - r, cy)
          .CurveTo(cx - r, cy - 0.5522847f * r, cx - 0.5522847f * r, cy - r, cx, cy - r)
          .CurveTo(cx + 0.5522847f * r, cy - r, cx + r, cy - 0.5522847f * r, cx + r, cy)
          .ClosePath();
    }

    // ── Вспомогательные методы ───────────────────────────────────────────────

    // MeasureLine оценивает ширину строки по фиксированной ширине символа при BodyFs = 4.6f:
    // кириллические символы — CyrPw, все прочие — AsciiPw.
    private const float AsciiPw = 2.4379997f;
    private const float CyrPw = 2.76f;

    private static float MeasureLine(string text)
    {
        float w = 0f;
        foreach (char c in text)
        {
            bool isCyrillic = c >= 0x0400 && c <= 0x04FF;
            if (isCyrillic) w += CyrPw; else w += AsciiPw;
        }
        return w;
    }

    private static string SysFont(string file)
    {
        var dir = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        return string.IsNullOrEmpty(dir) ? file : Path.Combine(dir, file);
    }

    private static bool IsQualifiedCert(X509Certificate2 cert)
    {
        foreach (var ext in cert.Extensions)
        {
            var oid = ext.Oid?.Value ?? "";
            // Квалифицированный сертификат
            if (oid == "1.2.643.100.111") return true;
            // Контур
            if (oid.StartsWith("1.3.6.1.4.1.52072.")) return true;
            // СберКорус
            if (oid.StartsWith("1.3.6.1.4.1.62564.")) return true;
        }
        return false;
    }

    private const float Margin = 15f;
    private const float Radius = 4.0f;
    private const float Pad = 5f;
    private const float TitleFs = 4.9f;
    private const float TitleLd = 1.15f;
    private const float BodyFs = 4.6f;
    private const float BodyLd = 1.1f;

    private static PdfFont LoadFont()
    {
        // На настольных ОС — встроенный Roboto (полная функциональность TTF)
        if (!OperatingSystem.IsAndroid())
        {
            try { return FromPath(EmbeddedFontPath()); } catch { }
        }

        // На Android — системные шрифты
        foreach (var path in SystemFonts)
        {
            if (!File.Exists(path)) continue;
            try { return FromPath(path); }
            catch { continue; }
        }

        // На Android встроенный Roboto — последний шанс
        try { return FromPath(EmbeddedFontPath()); }
        catch { }

        // Последний вариант — стандартный шрифт Helvetica
        return PdfFontFactory.CreateFont(StandardFonts.HELVETICA);
    }

    private static PdfFont FromPath(string path)
        => PdfFontFactory.CreateFont(path, PdfEncodings.IDENTITY_H,
            PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED);

    // Встроенный Roboto хранится в ресурсах сборки.
    // iText требует реальный путь к файлу — извлекаем ресурс во временную директорию.
    private static string EmbeddedFontPath()
    {
        if (_fontPath is not null && File.Exists(_fontPath)) return _fontPath;

        var asm = typeof(PdfStampService).Assembly;
        var resName = asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("Roboto-Regular.ttf", StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("Встроенный шрифт не найден");

        var dest = Path.Combine(Path.GetTempPath(), "solvodor-stamp-roboto.ttf");
        using (var src = asm.GetManifestResourceStream(resName)
            ?? throw new InvalidOperationException("Не удалось открыть встроенный шрифт"))
        using (var dst = File.Create(dest))
        {
            src.CopyTo(dst);
        }
        if (new FileInfo(dest).Length == 0)
            throw new InvalidOperationException("Встроенный шрифт пуст");
        _fontPath = dest;
        return dest;
    }

    private static string ExtractCn(string subject)
    {
        foreach (var part in subject.Split(','))
        {
            var eq = part.IndexOf('=');
            if (eq > 0 && part[..eq].Trim().Equals("CN", StringComparison.OrdinalIgnoreCase))
                return part[(eq + 1)..].Trim().Trim('"');
        }
        return subject;
    }
}
