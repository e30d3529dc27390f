/*
 * Builds a premium-only PDF that compares one client's results across several calculation rule
 * sets, treating the first entry as the baseline. Export checks the premium build and the request,
 * then builds a QuestPDF document whose pages are added in a fixed order: cover, comparison
 * tables, per-rule explanations, and the shared closing page. The comparison page compares each
 * entry's birth, year and day kin strings and its oracle line with the baseline's and highlights
 * the ones that differ. The file is written under the output directory with a timestamped name,
 * and its size and page count are read back into the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MayaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>
/// 流派ルール比較レポートPDF（プレミアムDL）。
/// 同一の生年月日と基準日を、複数の計算ルール（閏日の扱い・2月29日生まれの方の平年の誕生日の扱い）の組み合わせで計算し、
/// 出生キン・年回りキン・基準日キンと、オラクル5点の違いが生じる項目に差分のハイライトを付けて並べる。
/// 優劣を主張する体裁にしない（研究的レポートとして中立な表現を使う）。
/// </summary>
public sealed class MayaRuleSetPdfExporter : IMayaRuleSetPdfExporter
{
    /// <summary>
    /// Fill colour that Cell uses in place of the zebra background when a value differs from the
    /// baseline's.
    /// </summary>
    private const string DiffHighlight = "#F6DE9E";

    /// <summary>
    /// Returns a result describing the written file, or a result carrying only a message when the
    /// build is not premium.
    /// </summary>
    public MayaRuleSetPdfResult Export(MayaRuleSetPdfRequest request)
    {
        // The premium check comes before any validation, so a non-premium build writes no file. It
        // returns an empty path, zero size and zero pages, even for a request that would fail
        // validation.
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            return new MayaRuleSetPdfResult("", 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("流派比較レポートPDF"));
        }

        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);
        // At least one entry is required because entries[0] becomes the baseline; an empty list
        // would otherwise fail with an index error further down.
        if (request.Entries.Count == 0)
        {
            throw new ArgumentException("At least one rule set entry is required.", nameof(request));
        }

        var context = ToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var entries = request.Entries;
        // The baseline is always the first entry. Its own cells are compared with themselves and
        // so are never highlighted, and the explanation page lists it separately from the other
        // entries.
        var baseline = entries[0];
        var name = request.CustomerName;

        // The order of these calls is the page order in the PDF, and the closing page always comes
        // last.
        var document = QuestPDF.Fluent.Document.Create(container =>
        {
            AddCoverPage(container, context, request, baseline);
            AddComparisonPage(container, context, name, request, entries, baseline);
            AddExplanationPage(container, context, name, entries, baseline);
            ToolsPdfCommon.AddClosingPage(
                container, context, name, "ご利用にあたって", $"本レポートは、{name} 様の同一の生年月日・基準日を、閏日の扱い（日本標準方式／ドリームスペル厳密方式）と2月29日生まれの平年の誕生日の扱い（2月28日／3月1日）の組み合わせで計算し、違いが生じる項目を並べただけの資料です。どの方式が優れているかを判定・保証するものではなく、前提の違いをご確認いただくための資料としてご活用ください。");
        });

        // The timestamp goes down to the second. The whole name is passed through MakeSafeFileName
        // after SafeName has already been applied to the customer name.
        var path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"{ToolsPdfCommon.SafeName(name)}_{DateTime.Now:yyyyMMdd_HHmmss}_流派比較レポート.pdf"));
        document.GeneratePdf(path);
        // Size and page count are read from the file on disk after GeneratePdf, so they describe
        // the PDF as written. Two separate DateTimeOffset.Now calls are used, so the result time
        // can be slightly later than the time in the file name.
        return new MayaRuleSetPdfResult(path, new FileInfo(path).Length, PdfPageCounter.Count(path), DateTimeOffset.Now,
            $"流派比較レポート（{entries.Count}条件）を作成しました。");
    }

    /// <summary>
    /// Cover page: a key/value summary of the request, then a numbered table of every entry with
    /// its axis description, then a fixed note on the two rule axes.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext c, MayaRuleSetPdfRequest request, MayaRuleSetPdfEntry baseline)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, request.CustomerName, column =>
        {
            PdfReportComponents.AddHeading(column, c, "流派比較レポート", $"{request.CustomerName} 様　同一の生年月日を{request.Entries.Count}つの計算条件で比べた資料");
            column.Item().PaddingTop(16).Table(table =>
            {
                table.ColumnsDefinition(cd => { cd.ConstantColumn(120); cd.RelativeColumn(); });
                PdfReportComponents.AddKeyValueRow(table, c, "お名前", request.CustomerName + " 様");
                PdfReportComponents.AddKeyValueRow(table, c, "生年月日・性別", request.BirthLine);
                PdfReportComponents.AddKeyValueRow(table, c, "基準日", ToolsPdfCommon.Fmt(request.BaseDate));
                PdfReportComponents.AddKeyValueRow(table, c, "比較する条件の数", $"{request.Entries.Count} 条件");
                PdfReportComponents.AddKeyValueRow(table, c, "比較の基準", baseline.DisplayName);
                PdfReportComponents.AddKeyValueRow(table, c, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
            });

            // 条件の説明表
            column.Item().PaddingTop(10).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(26);
                    cd.RelativeColumn(1.4f);
                    cd.RelativeColumn(2.4f);
                });
                table.Header(h =>
                {
                    foreach (var head in new[] { "No", "条件", "計算の前提（2軸）" })
                    {
                        h.Cell().Background(p.Navy).Padding(5).Text(head).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                    }
                });
                // Zebra striping by index: rows 0 and 2 stay white and row 1 gets Washi. The No
                // column shows i + 1, so numbering starts at 1.
                for (var i = 0; i < request.Entries.Count; i++)
                {
                    var entry = request.Entries[i];
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text((i + 1).ToString()).FontSize(8.6f);
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.AxisDescription).FontSize(8f).FontColor(p.SubInk);
                }
            });

            column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                .Text("マヤ暦（ツォルキン）の流派差は、閏日（2月29日）を数えるか数えないか、および2月29日生まれの方の平年の誕生日を2月28日と3月1日のどちらで扱うかの2つの軸です。本レポートは同じ生年月日と基準日をそれらの組み合わせすべてで鑑定し、結果の違いを並べます。優劣を示すものではありません。")
                .FontSize(9.6f).LineHeight(1.6f);
        });
    }

    /// <summary>
    /// Two tables share the same row order and striping. One shows the three kin values per entry,
    /// the other shows the oracle line per entry. Each cell is highlighted only when its string
    /// differs from the baseline's.
    /// </summary>
    private static void AddComparisonPage(IDocumentContainer container, PdfReportContext c, string name,
        MayaRuleSetPdfRequest request, IReadOnlyList<MayaRuleSetPdfEntry> entries, MayaRuleSetPdfEntry baseline)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "比較表　出生キン・年回りキン・基準日のキン",
                $"基準＝{baseline.DisplayName}。基準と異なるセルを淡色でハイライトしています");
            column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.3f)).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.RelativeColumn(1.4f);
                    cd.RelativeColumn(1.5f);
                    cd.RelativeColumn(1.5f);
                    cd.RelativeColumn(1.6f);
                });
                table.Header(h =>
                {
                    // The last header embeds the month and day of the base date. For example, a
                    // base date of March 5 gives 基準日（3月5日）のキン.
                    foreach (var head in new[] { "条件", "出生キン", "年回りキン", $"基準日（{request.BaseDate.Month}月{request.BaseDate.Day}日）のキン" })
                    {
                        PlainPagePdfCommon.HeaderCell(h, p, head, 8.6f);
                    }
                });
                for (var i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DisplayName).FontSize(8.6f).SemiBold().FontColor(p.Navy);
                    // Each column is compared on its own with ordinal string inequality. A row can
                    // therefore have its birth kin highlighted while its year kin is not, and any
                    // text difference, even only in formatting, counts as a difference.
                    Cell(table, p, bg, entry.BirthKin, entry.BirthKin != baseline.BirthKin);
                    Cell(table, p, bg, entry.YearKin, entry.YearKin != baseline.YearKin);
                    Cell(table, p, bg, entry.DayKin, entry.DayKin != baseline.DayKin);
                }
            });

            column.Item().PaddingTop(14).Text("オラクル5点（運命・ガイド・類似・反対・神秘）").FontSize(11).SemiBold().FontColor(p.Navy);
            column.Item().PaddingTop(4).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.RelativeColumn(1.4f);
                    cd.RelativeColumn(4.6f);
                });
                table.Header(h =>
                {
                    PlainPagePdfCommon.HeaderCell(h, p, "条件", 8.6f);
                    PlainPagePdfCommon.HeaderCell(h, p, "オラクル5点", 8.6f);
                });
                // The five oracle points are compared as a single string, so a change in any one
                // of them highlights the whole cell.
                for (var i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DisplayName).FontSize(8.6f).SemiBold().FontColor(p.Navy);
                    Cell(table, p, bg, entry.OracleLine, entry.OracleLine != baseline.OracleLine);
                }
            });

            column.Item().PaddingTop(10).Text("※ 閏日（2月29日）の扱いは、閏年の2月29日〜3月31日のキンにだけ影響します。2月29日生まれの方の平年の誕生日の扱いは、年回りキンにだけ影響します。該当しない生年月日・基準日では、4つの条件の結果は同じになります。")
                .FontSize(8.4f).FontColor(p.SubInk).LineHeight(1.5f);
        });
    }

    /// <summary>
    /// Explanation page: the baseline is shown as a single line with its axis description, and
    /// every later entry gets its own block with its difference memo and leap-day note.
    /// </summary>
    private static void AddExplanationPage(IDocumentContainer container, PdfReportContext c, string name,
        IReadOnlyList<MayaRuleSetPdfEntry> entries, MayaRuleSetPdfEntry baseline)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "流派差の解説", "どの前提の違いが、各条件の結果の違いを生んでいるか");
            column.Item().PaddingTop(4).Text($"基準（{baseline.DisplayName}）：{baseline.AxisDescription}")
                .FontSize(9.4f).FontColor(p.SubInk).LineHeight(1.6f);
            // Skip(1) leaves out the baseline. With only one entry, the page holds just the
            // heading, the baseline line and the closing box.
            foreach (var entry in entries.Skip(1))
            {
                // ShowEntire keeps each entry's block on one page instead of letting it split
                // across a page break.
                column.Item().PaddingTop(12).ShowEntire().Column(block =>
                {
                    block.Item().Row(row =>
                    {
                        row.ConstantItem(5).Background(p.Enji);
                        row.ConstantItem(8);
                        row.RelativeItem().Text(entry.DisplayName).FontSize(10.5f).Bold().FontColor(p.Navy);
                    });
                    block.Item().PaddingTop(4).Text(entry.AxisDescription).FontSize(9.2f).LineHeight(1.6f).FontColor(p.Ink);
                    block.Item().PaddingTop(3).Text($"基準との差分　{entry.DifferenceMemo}").FontSize(8.8f).LineHeight(1.5f).FontColor(p.SubInk);
                    block.Item().PaddingTop(2).Text($"閏日　{entry.LeapNote}").FontSize(8.6f).FontColor(p.SubInk);
                });
            }
            column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                .Text("2つの軸（閏日の扱い・2月29日生まれの平年の誕生日の扱い）はすべての条件で共通で、選ぶ値が異なるために結果が変わります。")
                .FontSize(8.8f).LineHeight(1.6f);
        });
    }

    /// <summary>
    /// A differing value changes both the background, to DiffHighlight, and the text colour, to
    /// Enji. A matching value keeps the zebra colour passed in by the caller and Ink text.
    /// </summary>
    private static void Cell(TableDescriptor table, PdfPalette p, string zebraBg, string value, bool isDiff)
    {
        var bg = isDiff ? DiffHighlight : zebraBg;
        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(value)
            .FontSize(8.4f).FontColor(isDiff ? p.Enji : p.Ink);
    }
}
