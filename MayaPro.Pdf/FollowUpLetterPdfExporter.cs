/*
 * Builds a one-customer monthly follow-up letter as a PDF and writes it into the requested output
 * directory. Export checks the premium build first, then validates the inputs and creates a render
 * context whose palette supplies every colour used. It then lays out the heading, greeting, the
 * three sign lines, either a turning-point table or a fallback note, the closing and the
 * disclaimer in a single page column. Last, it saves the file and reads back its size and page
 * count for the result.
 */
using MayaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace MayaPro.Pdf;

/// <summary>
/// フォローレター（「今月のお便り」）PDF。
/// 今年・今月・今日のキン／年回りキンの切替わり（＋黒キン年入り）を、ご挨拶と結びの文に添えて出力します。Premium 限定。
/// </summary>
public sealed class FollowUpLetterPdfExporter : IFollowUpLetterPdfExporter
{
    public FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request)
    {
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            // On a non-premium build nothing is validated or written: the result has an empty
            // path, zero size and zero pages, and only the message says why.
            return new FollowUpLetterPdfResult("", 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("フォローレターPDF"));
        }

        // This runs before any context or document is built, so a rejected name or directory stops
        // the export before a file exists.
        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);

        // The profile, trial flag and theme id all go into this one context, and the palette taken
        // from it drives every colour below.
        var ctx = ToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var p = ctx.Palette;

        var document = Document.Create(container =>
        {
            PlainPagePdfCommon.PlainPage(container, ctx, column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "今月のお便り", $"{request.CustomerName} 様　{DateTime.Now:yyyy年M月}");

                column.Item().PaddingTop(12).Text(request.Greeting).FontSize(10.2f).LineHeight(1.55f);

                column.Item().PaddingTop(14).Element(e => OfficePdfCommon.SectionTitle(e, ctx, "今年・今月・今日のキン"));
                column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Column(box =>
                {
                    box.Item().Text("今年　" + request.ThisYearLabel).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.5f);
                    box.Item().PaddingTop(5).Text("今月　" + request.ThisMonthLabel).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.5f);
                    box.Item().PaddingTop(5).Text("今日　" + request.TodayLabel).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.5f);
                });

                column.Item().PaddingTop(14).Element(e => OfficePdfCommon.SectionTitle(e, ctx, "転機のご案内"));
                // With no events the table and its footnote are both left out and a reassuring
                // paragraph stands in, so the footnote only ever appears under a non-empty table.
                if (request.UpcomingEvents.Count == 0)
                {
                    column.Item().PaddingTop(6).Text("今のところ、今月〜数か月以内に年回りキンの切替わり（誕生日）や黒キンの年入りは見つかりませんでした。落ち着いてお過ごしいただける時期です。")
                        .FontSize(10).LineHeight(1.55f).FontColor(p.SubInk);
                }
                else
                {
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        // Two fixed widths of 76 and 96 points are kept for date and kind, and the
                        // third column takes whatever width is left. Each loop pass adds exactly
                        // three cells, so every event fills one row in header order.
                        table.ColumnsDefinition(cd =>
                        {
                            cd.ConstantColumn(76);
                            cd.ConstantColumn(96);
                            cd.RelativeColumn();
                        });
                        table.Header(h =>
                        {
                            foreach (var head in new[] { "時期", "区分", "内容" })
                            {
                                h.Cell().Background(p.Navy).Padding(4).Text(head).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                            }
                        });
                        for (var i = 0; i < request.UpcomingEvents.Count; i++)
                        {
                            var ev = request.UpcomingEvents[i];
                            // Odd indexes get the washi colour, so rows 0, 2 and 4 are white and
                            // rows 1 and 3 are shaded, and striping always starts white.
                            var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                            table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                                .Text($"{ev.Date:M月d日}").FontSize(9);
                            table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                                .Text(ev.Kind).FontSize(9).SemiBold().FontColor(p.Navy);
                            table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                                .Text(ev.Title).FontSize(9);
                        }
                    });
                    column.Item().PaddingTop(6).Text("※ 切替わりの時期のみをお知らせするもので、吉凶を断定するものではありません。詳しくは改めての鑑定でご案内いたします。")
                        .FontSize(8.4f).FontColor(p.SubInk);
                }

                column.Item().PaddingTop(16).Text(request.Closing).FontSize(10.2f).LineHeight(1.55f);
                column.Item().PaddingTop(10).Text(request.Disclaimer).FontSize(8.2f).FontColor(p.SubInk).LineHeight(1.45f);
            });
        });

        // The customer name is made file-safe and then given a timestamp down to the second, and
        // the whole name is sanitised once more with the fixed suffix included.
        var fileName = PdfReportComponents.MakeSafeFileName($"{ToolsPdfCommon.SafeName(request.CustomerName)}_{DateTime.Now:yyyyMMdd_HHmmss}_今月のお便り.pdf");
        var pathPdf = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(pathPdf);

        // Page count and size are both read from the written file, so the result describes what is
        // on disk rather than the layout in memory.
        var pageCount = PdfPageCounter.Count(pathPdf);
        return new FollowUpLetterPdfResult(
            pathPdf,
            new FileInfo(pathPdf).Length,
            pageCount,
            DateTimeOffset.Now,
            $"フォローレター「今月のお便り」を作成しました（{request.CustomerName} 様・{pageCount}頁）。");
    }
}
