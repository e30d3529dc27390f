/*
 * Builds the monthly deep report for one year: a cover, a summary page (birth kin, oracle, the
 * year's kin and its relation), one page per month with its wave table, oracle days and a block
 * per wave (keyword, nature, relation text, library entry, gap days), and a closing page. Once the
 * file is written it reads back its size and page count for the result.
 */
using MayaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>月運深掘りレポートPDF。1年12か月の波と出生オラクルとの関係を月ごとに掘り下げる。Premium 限定。</summary>
public sealed class MayaMonthlyDeepReportPdfExporter : IMayaMonthlyDeepReportPdfExporter
{
    public MayaMonthlyDeepReportPdfResult Export(MayaMonthlyDeepReportPdfRequest request)
    {
        // Non-premium builds return before any validation or file work, with an empty path, zero
        // size, zero pages and the premium-only message as the result text.
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            return new MayaMonthlyDeepReportPdfResult("", 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("月運深掘りレポートPDF"));
        }

        // Validation runs only on premium builds, after the gate, and before any layout or file
        // write.
        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);
        var c = ToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var d = request.Data;
        var name = request.CustomerName;

        // Pages are added in a set order: cover, summary, one month page per entry of d.Months in
        // list order, then the closing page.
        var document = Document.Create(container =>
        {
            PdfReportComponents.AddClassicCoverPage(container, c, name, $"{request.Year}年版", d.LeapModeLabel, new PdfReportComponents.ClassicCoverContent(
                "月　運　深　掘　り", "―　12か月の波と、出生オラクルとの関係　―", "暦", $"{request.Year}年　月運深掘りレポート",
                "本書はマヤ暦（ツォルキン）に基づく月ごとの目安です。"));
            AddSummaryPage(container, c, name, d);
            foreach (var m in d.Months) AddMonthPage(container, c, name, d.Year, m);
            ToolsPdfCommon.AddClosingPage(container, c, name, "ご利用にあたって",
                "各月の波（ウェイブスペル）と日のキンは、鑑定書の月運・日運と同じ暦の計算で求めています。"
                + "出生オラクルとの関係は、波の主題の紋章が出生キンのオラクル（運命・ガイド・類似・反対・神秘）のどれに当たるかを示すもので、吉凶を決めるものではありません。");
        });

        // The file name joins the sanitised customer name, the local time to the second and the
        // year, so two exports for the same name and year within one second get the same path.
        var path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"{ToolsPdfCommon.SafeName(name)}_{DateTime.Now:yyyyMMdd_HHmmss}_{request.Year}年_月運深掘り.pdf"));
        // The document is written to disk first because the page count and size below are read
        // back from the written file, not estimated from the layout.
        document.GeneratePdf(path);
        // The count reflects the real pagination, so a month page whose wave blocks overflow adds
        // pages to this number.
        var pageCount = PdfPageCounter.Count(path);
        return new MayaMonthlyDeepReportPdfResult(path, new FileInfo(path).Length, pageCount, DateTimeOffset.Now,
            $"{request.Year}年の月運深掘りレポートを作成しました（{d.Months.Count}か月・{pageCount}頁・{d.LeapModeLabel}）。");
    }

    private static void AddSummaryPage(IDocumentContainer container, PdfReportContext c, string name, MayaMonthlyDeepData d)
    {
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"{d.Year}年の月運深掘り", "出生キンと、その年の年回りキン");
            column.Item().PaddingTop(16).Table(table =>
            {
                table.ColumnsDefinition(cd => { cd.ConstantColumn(130); cd.RelativeColumn(); });
                PdfReportComponents.AddKeyValueRow(table, c, "お名前", name + " 様");
                PdfReportComponents.AddKeyValueRow(table, c, "出生キン", ToolsPdfCommon.Summary(d.BirthCard));
                PdfReportComponents.AddKeyValueRow(table, c, "オラクル5点", d.OracleLine);
                PdfReportComponents.AddKeyValueRow(table, c, "年回りキン", (d.Age is int age ? $"{age}歳　" : "") + ToolsPdfCommon.Summary(d.YearKin));
                PdfReportComponents.AddKeyValueRow(table, c, "出生キンとの関係", d.YearKinRelationLabel);
                PdfReportComponents.AddKeyValueRow(table, c, "採用した閏日方式", d.LeapModeLabel);
            });
            // Each month becomes one row whose four cells follow the header order: month, main
            // wave, relation, gap-day count.
            ToolsPdfCommon.DataTable(column, c,
                [("月", 40), ("主波", 0), ("出生オラクルとの関係", 110), ("黒キン", 44)],
                d.Months.Select(m => new[] { $"{m.Month}月", m.MainWaveLabel, m.MainRelationLabel, $"{m.GapDayCount}日" }).ToList(),
                9f, null, 16);
        });
    }

    private static void AddMonthPage(IDocumentContainer container, PdfReportContext c, string name, int year, MayaMonthlyDeepMonth m)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"{year}年{m.Month}月", $"主波は{m.MainWaveLabel}。出生オラクルとの関係：{m.MainRelationLabel}");
            // Each wave yields six cells, in the same order as the six headers, so adding a column
            // means changing both lists together.
            ToolsPdfCommon.DataTable(column, c,
                [("波", 0), ("期間", 96), ("波内の位置", 92), ("日数", 32), ("黒キン", 36), ("関係", 80)],
                m.Waves.Select(w => new[] { w.WaveLabel, w.PeriodLabel, w.PositionLabel, $"{w.DayCount}日", $"{w.GapDayCount}日", w.RelationLabel }).ToList(),
                8.6f);
            column.Item().PaddingTop(6).Text($"オラクルの日：{m.OracleDaysLabel}　／　黒キンの日：{m.GapDayCount}日").FontSize(9).FontColor(p.SubInk);
            foreach (var w in m.Waves)
            {
                // ShowEntire keeps each wave block on a single page, moving it whole to the next
                // page instead of splitting it across a page break.
                column.Item().PaddingTop(12).ShowEntire().Column(block =>
                {
                    block.Item().Element(e => PdfReportComponents.SectionHeading(e, c, $"{w.WaveLabel}（{w.PeriodLabel}）"));
                    block.Item().PaddingTop(4).Text($"{w.SealName}・{w.ColorName}　キーワード：{w.Keyword}").FontSize(10).SemiBold().FontColor(p.Enji);
                    // Nature and relation text are optional and skipped when null or whitespace,
                    // while the keyword line and relation label are always printed.
                    if (!string.IsNullOrWhiteSpace(w.Nature)) block.Item().PaddingTop(3).Text(w.Nature).FontSize(9.8f).LineHeight(1.55f);
                    block.Item().PaddingTop(3).Text($"出生オラクルとの関係：{w.RelationLabel}").FontSize(9.8f).FontColor(p.Navy);
                    if (!string.IsNullOrWhiteSpace(w.RelationText)) block.Item().PaddingTop(2).Text(w.RelationText).FontSize(9.8f).LineHeight(1.55f);
                    // The boxed library entry appears only when its body has text, and inside it
                    // the title is optional on its own.
                    if (!string.IsNullOrWhiteSpace(w.LibraryBody))
                    {
                        block.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).Column(lib =>
                        {
                            if (!string.IsNullOrWhiteSpace(w.LibraryTitle)) lib.Item().Text(w.LibraryTitle).FontSize(10).SemiBold().FontColor(p.Navy);
                            lib.Item().PaddingTop(2).Text(w.LibraryBody).FontSize(9.6f).LineHeight(1.55f);
                        });
                    }
                    // The gap-day line is printed for every wave, even when its dates label is
                    // empty.
                    block.Item().PaddingTop(3).Text($"黒キンの日：{w.GapDatesLabel}").FontSize(9).FontColor(p.SubInk);
                });
            }
        });
    }
}
