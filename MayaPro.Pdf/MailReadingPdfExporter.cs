/*
 * Writes a mail reading as a PDF: the greeting, the draft's sections (each a heading line followed
 * by its body, sections separated by blank lines), the closing and the disclaimer on one flowing
 * page set. After the premium check it validates the request, builds the context, saves the file
 * and reads back its size and page count for the result.
 */
using MayaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;

namespace MayaPro.Pdf;

/// <summary>メール鑑定PDF。ご挨拶・鑑定文・結び・免責を、お送りする形のまま出力する。Premium 限定。</summary>
public sealed class MailReadingPdfExporter : IMailReadingPdfExporter
{
    public MailReadingPdfResult Export(MailReadingPdfRequest request)
    {
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            return new MailReadingPdfResult("", 0, 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("メール鑑定PDF"));
        }

        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);
        var ctx = ToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var p = ctx.Palette;
        var body = request.DraftBody ?? "";

        var document = Document.Create(container =>
        {
            PlainPagePdfCommon.PlainPage(container, ctx, column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "メール鑑定", $"{request.CustomerName} 様　{request.CategoryLabel}（目安 {request.TargetChars}字）");
                if (!string.IsNullOrWhiteSpace(request.Greeting))
                    column.Item().PaddingTop(12).Text(request.Greeting).FontSize(10.4f).LineHeight(1.6f);

                // Each blank-line separated block is one section: its first line is the heading and
                // the rest is the body.
                foreach (var block in body.Replace("\r\n", "\n").Split("\n\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var lines = block.Split('\n', 2);
                    column.Item().PaddingTop(14).Element(e => OfficePdfCommon.SectionTitle(e, ctx, lines[0], 11));
                    if (lines.Length > 1)
                        column.Item().PaddingTop(5).Text(lines[1].Trim()).FontSize(10.4f).LineHeight(1.7f).FontColor(p.Ink);
                }

                if (!string.IsNullOrWhiteSpace(request.Closing))
                    column.Item().PaddingTop(16).Text(request.Closing).FontSize(10.4f).LineHeight(1.6f);
                if (!string.IsNullOrWhiteSpace(request.Disclaimer))
                    column.Item().PaddingTop(10).Text(request.Disclaimer).FontSize(8.2f).FontColor(p.SubInk).LineHeight(1.45f);
            });
        });

        var path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"{ToolsPdfCommon.SafeName(request.CustomerName)}_{DateTime.Now:yyyyMMdd_HHmmss}_メール鑑定.pdf"));
        document.GeneratePdf(path);
        var pageCount = PdfPageCounter.Count(path);
        return new MailReadingPdfResult(path, new FileInfo(path).Length, pageCount, body.Length, DateTimeOffset.Now,
            $"メール鑑定PDFを作成しました（{request.CustomerName} 様・{body.Length}字・{pageCount}頁）。");
    }
}
