/*
 * Stand-in for QuestPDF's output: pages are laid out once (each page set flows over as many
 * pages as its content needs) and drawn with SkiaSharp into a PDF file or into one image per page.
 */
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

/// <summary>文書の出力。</summary>
public static class GenerateExtensions
{
    /// <summary>PDF ファイルを書く。</summary>
    public static void GeneratePdf(this Document document, string filePath)
    {
        var pages = Layout(document);
        using (var stream = File.Create(filePath))
        using (var pdf = SKDocument.CreatePdf(stream))
        {
            foreach (var (set, content) in pages)
            {
                var canvas = pdf.BeginPage(set.PageSize.Width, set.PageSize.Height);
                DrawPage(canvas, set, content);
                pdf.EndPage();
            }
            pdf.Close();
        }
    }

    /// <summary>ページごとの画像を作る。</summary>
    public static IEnumerable<byte[]> GenerateImages(this Document document, ImageGenerationSettings settings)
    {
        float scale = settings.RasterDpi / 72f;
        foreach (var (set, content) in Layout(document))
        {
            var info = new SKImageInfo((int)Math.Ceiling(set.PageSize.Width * scale), (int)Math.Ceiling(set.PageSize.Height * scale));
            using var surface = SKSurface.Create(info);
            surface.Canvas.Clear(SKColors.White);
            surface.Canvas.Scale(scale);
            DrawPage(surface.Canvas, set, content);
            using var image = surface.Snapshot();
            // Only RasterDpi is read from the settings, and every page is encoded as PNG at a
            // fixed quality. QuestPDF's GenerateImages encodes in the ImageFormat and compression
            // quality that the settings give.
            using var data = image.Encode(SKEncodedImageFormat.Png, 80);
            yield return data.ToArray();
        }
    }

    private static float ContentWidth(PageDescriptor p) => p.PageSize.Width - 2 * p.MarginValue;

    /// <summary>各ページ集合の内容を、ヘッダーとフッターを除いた高さごとに切り分ける。</summary>
    private static List<(PageDescriptor Set, Element? Content)> Layout(Document document)
    {
        var pages = new List<(PageDescriptor, Element?)>();
        foreach (var set in document.PageSets)
        {
            foreach (var slot in new[] { set.HeaderSlot, set.ContentSlot, set.FooterSlot, set.ForegroundSlot })
                slot.El.Prepare(set.Style);
            float w = ContentWidth(set);
            float avail = set.PageSize.Height - 2 * set.MarginValue - set.HeaderSlot.El.Measure(w) - set.FooterSlot.El.Measure(w);
            Element? rest = set.ContentSlot.El;
            do
            {
                var (head, tail) = rest.Split(w, avail, true);
                pages.Add((set, head));
                rest = tail;
            } while (rest is not null);
        }
        return pages;
    }

    private static void DrawPage(SKCanvas canvas, PageDescriptor set, Element? content)
    {
        float m = set.MarginValue, w = ContentWidth(set), pageH = set.PageSize.Height;
        using (var bg = new SKPaint { Color = Paint.Parse(set.Color) })
            canvas.DrawRect(0, 0, set.PageSize.Width, pageH, bg);
        var header = set.HeaderSlot.El;
        var footer = set.FooterSlot.El;
        float hh = header.Measure(w), fh = footer.Measure(w);
        header.Draw(canvas, m, m, w, hh);
        if (content is not null)
        {
            float top = m + hh, avail = pageH - 2 * m - hh - fh;
            canvas.Save();
            // Content placed on an empty page although it does not fit is cut off here at the edge
            // of the content area. QuestPDF raises a layout exception instead of drawing such
            // content.
            canvas.ClipRect(new SKRect(m - 2, top - 2, m + w + 2, top + avail + 2));
            content.Draw(canvas, m, top, w, Math.Min(avail, content.Measure(w)));
            canvas.Restore();
        }
        footer.Draw(canvas, m, pageH - m - fh, w, fh);
        set.ForegroundSlot.El.Draw(canvas, m, m, w, pageH - 2 * m);
    }
}
