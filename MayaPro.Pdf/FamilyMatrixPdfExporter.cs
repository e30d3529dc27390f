/*
 * Assembles a family compatibility PDF from precomputed reading data and writes it to disk. Export
 * checks the premium gate and its inputs, then computes everything once: the pair list, the yearly
 * timeline and one sign card per member. It passes these, with a single PdfReportContext, into the
 * page builders in the order the pages appear. The cards list is read by position, so cards[i]
 * must stay aligned with members[i]. Matrix cells find their pair by member index. File size and
 * page count are read back from the written file, so that step must come after generation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FortuneKit.Pdf;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Document = QuestPDF.Fluent.Document;

namespace MayaPro.Pdf;

/// <summary>家族相性マトリクスPDFを作る製品実装（有料版）。</summary>
public sealed class FamilyMatrixPdfExporter : IFamilyMatrixPdfExporter
{
    /// <summary>ペア詳細は先頭から最大15組まで（PDFの過度な肥大を避ける安全弁）。</summary>
    private const int MaxPairDetails = 15;

    public FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request)
    {
        // In a non-premium build, Export returns early with an empty path, zero size, page and
        // pair counts, and a message. No validation runs and no file is written.
        if (!ToolsPdfCommon.IsPremiumBuild)
            return new FamilyMatrixPdfResult("", 0L, 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("家族相性マトリクスPDF"));

        ToolsPdfCommon.Validate(request.FamilyName, request.OutputDirectory);
        // Counts outside 3..6 throw. With 2 or 7 members, for example, the message reports the
        // count that was given.
        if (request.Members.Count is < FamilyMatrixLimits.MinMembers or > FamilyMatrixLimits.MaxMembers)
            throw new ArgumentOutOfRangeException(nameof(request),
                $"家族相性マトリクスは3〜6名に対応しています（{request.Members.Count}名が指定されました）。");

        // Every page builder receives this same context, which supplies the palette, and through
        // ToolsPdfCommon.AddPage the trial and theme settings as well.
        var ctx = ToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var members = request.Members;
        var pairs = MayaFamilyMatrixBuilder.BuildPairs(members);
        // The current local year is passed as the start year, and AddTimelinePage later reads it
        // back from the first cell rather than taking it again here.
        var timeline = MayaFamilyMatrixBuilder.BuildTimeline(members, request.Settings, DateTime.Now.Year);
        var family = request.FamilyName;
        var kit = MayaToolsKit.Default;
        // One card is built per member in the same order, because AddMemberOverviewPage looks up
        // cards[i] by the member's index.
        var cards = members.Select(m => RationaleLabels.Card(m.Profile.Birth.Primary, kit.Master)).ToList();

        // Pages are emitted in call order, so the pair-detail page follows the matrix page; its
        // truncation note refers the reader back to that matrix.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, family, members);
            AddMemberOverviewPage(container, ctx, family, members, cards);
            AddMatrixPage(container, ctx, family, members, pairs);
            AddPairDetailPages(container, ctx, family, pairs);
            AddTimelinePage(container, ctx, family, timeline);
            ToolsPdfCommon.AddClosingPage(container, ctx, family, "結び・ご利用にあたって",
                $"{family} 様のご家族・親しいご関係にある皆さまが、それぞれの持ち味を知り、日々の関わり方を見つめ直すきっかけになれば幸いです。本書の評価は優劣を示すものではなく、お互いを理解し合うためのヒントとしてご活用ください。");
        });

        // The family name is sanitised on its own, then the whole name is sanitised again before
        // it is combined with the output directory. The timestamp has second resolution.
        var fileName =
            $"{ToolsPdfCommon.SafeName(family)}_{DateTime.Now:yyyyMMdd_HHmmss}_家族相性マトリクス.pdf";
        var path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(fileName));
        // Writes the PDF synchronously, so the file exists when the size and page count are read
        // just below.
        document.GeneratePdf(path);

        // This timestamp is taken after generation, so it can differ from the one embedded in the
        // file name.
        return new FamilyMatrixPdfResult(path, new FileInfo(path).Length, PdfPageCounter.Count(path),
            pairs.Count, DateTimeOffset.Now,
            $"家族相性マトリクスPDF（{members.Count}名・{pairs.Count}組）を作成しました。");
    }

    // --- 表紙 ------------------------------------------------------------

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext c, string family,
        IReadOnlyList<FamilyMatrixMember> members)
    {
        // The palette is captured once so that the closures below share its colours.
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, family, column =>
        {
            PdfReportComponents.AddHeading(column, c, "家族相性マトリクス鑑定書",
                $"{family} 様　ご家族・親しいご関係にある{members.Count}名の相性を一覧できる鑑定書");

            // The table has three columns: a fixed 30-point number column, a flexible name column
            // and a fixed 120-point birth-date column.
            column.Item().PaddingTop(20).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(30);
                    cd.RelativeColumn();
                    cd.ConstantColumn(120);
                });
                table.Header(h =>
                {
                    foreach (var head in new[] { "No", "お名前", "生年月日" })
                        h.Cell().Background(p.Navy).Padding(6)
                            .Text(head).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                });
                // Cells are added row by row, three per member, to fill the three-column grid.
                // Numbering is 1-based, and odd indices use the Washi background, so the 2nd, 4th
                // and 6th rows are shaded.
                for (var i = 0; i < members.Count; i++)
                {
                    var m = members[i];
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text((i + 1).ToString()).FontSize(10);
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text(m.DisplayName).FontSize(11).SemiBold().FontColor(p.Navy);
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text(ToolsPdfCommon.Fmt(m.Profile.Subject.BirthDate)).FontSize(10);
                }
            });

            column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                .Text("本書は、ご家族や親しいご関係にある皆さまの間柄を、マヤ暦（ツォルキン）の相性鑑定でまとめてご覧いただくための資料です。どなたかを評価したり比較したりするものではなく、お互いの持ち味を知り、日々の関わり方を見つめ直すヒントとしてご活用ください。")
                .FontSize(9.8f).LineHeight(1.6f);

            // The creation date is the local date at render time and is independent of the date in
            // the file name.
            column.Item().PaddingTop(12)
                .Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
        });
    }

    // --- メンバー一覧（各人の出生キン） ------------------------------------

    private static void AddMemberOverviewPage(IDocumentContainer container, PdfReportContext c, string family,
        IReadOnlyList<FamilyMatrixMember> members, IReadOnlyList<MayaKinCard> cards)
    {
        ToolsPdfCommon.AddPage(container, c, family, column =>
        {
            PdfReportComponents.AddHeading(column, c, "メンバー一覧", "各人の出生キン・太陽の紋章・銀河の音・色・ウェイブスペル・城");

            // Each column is a header label with a width. The rows built below must supply exactly
            // seven strings in the same order as these headers.
            ToolsPdfCommon.DataTable(column, c,
                new[] { ("お名前", 0f), ("キン", 54f), ("紋章", 70f), ("音", 70f), ("色", 24f), ("波", 40f), ("城", 44f) },
                members.Select((m, i) =>
                {
                    // The lambda uses the Select index so that each member is matched to the card
                    // built for it in Export.
                    var card = cards[i];
                    return new[]
                    {
                        m.DisplayName,
                        card.KinLabel + (card.IsGap ? "●" : ""),
                        card.SealName, card.ToneLabel, card.ColorName,
                        $"第{card.WavespellNo}", $"第{card.CastleNo}"
                    };
                }).ToList(), 9f, null, 12f, "該当する日はありません。");

            // The footnote explains the ● suffix that is appended to the kin label when card.IsGap
            // is true.
            column.Item().PaddingTop(10).Text("※ ●＝黒キン。キンは260日で一巡する暦の番号で、同じ色・同じ音・同じ波の方どうしは持ち味を共有しやすいとされます。")
                .FontSize(8.4f).FontColor(c.Palette.SubInk);
        });
    }

    // --- 相性マトリクス表 --------------------------------------------------

    private static void AddMatrixPage(IDocumentContainer container, PdfReportContext c, string family,
        IReadOnlyList<FamilyMatrixMember> members, IReadOnlyList<MayaFamilyPair> pairs)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, family, column =>
        {
            PdfReportComponents.AddHeading(column, c, "相性マトリクス", "総合評価　◎良好・○おおむね良好・△普通・▲歩み寄りで深まる（対角線は該当なしの―）");

            column.Item().PaddingTop(12).Table(table =>
            {
                // The grid has one fixed 78-point label column plus one flexible column per
                // member, so the header row needs members.Count + 1 cells.
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(78);
                    foreach (var _ in members) cd.RelativeColumn();
                });
                table.Header(h =>
                {
                    // The empty corner cell keeps the member-name headers aligned over their
                    // columns.
                    h.Cell().Background(p.Navy).Padding(5).Text("").FontColor(Colors.White).FontSize(8.6f);
                    foreach (var m in members)
                        h.Cell().Background(p.Navy).Padding(4)
                            .AlignCenter().Text(m.DisplayName).FontSize(8).SemiBold().FontColor(Colors.White);
                });
                // The full square is drawn, and both (i, j) and (j, i) show the same pair entry,
                // so the grid is symmetric. Diagonal cells show only a dash.
                for (var i = 0; i < members.Count; i++)
                {
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                        .Text(members[i].DisplayName).FontSize(9).SemiBold().FontColor(p.Navy);
                    for (var j = 0; j < members.Count; j++)
                    {
                        if (i == j)
                        {
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                                .AlignCenter().Text("―").FontSize(11).FontColor(p.SubInk);
                            continue;
                        }
                        // The lookup accepts either index order. For example, cell (2, 0) matches
                        // a pair stored with IndexA 0 and IndexB 2. First throws
                        // InvalidOperationException if any two distinct members have no pair
                        // entry.
                        var pair = pairs.First(pr =>
                            (pr.IndexA == i && pr.IndexB == j) || (pr.IndexA == j && pr.IndexB == i));
                        table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(4)
                            .AlignCenter().Column(cell =>
                            {
                                // Only the overall score is shown here, as a symbol. The numeric
                                // scores appear on the pair-detail page.
                                cell.Item().AlignCenter().Text(MayaFamilyMatrixBuilder.GradeSymbol(pair.Overall))
                                    .FontSize(13).Bold().FontColor(p.Navy);
                                cell.Item().AlignCenter().Text(pair.RelationLabel).FontSize(7.2f)
                                    .FontColor(p.SubInk);
                            });
                    }
                }
            });

            column.Item().PaddingTop(10)
                .Text("※ 評価記号は既存の1対1相性鑑定（総合スコア＝独自指標）の区分をそのまま用いています。小さな文字は出生キンどうしの関係種別（ガイド・類似・反対・神秘など）です。優劣ではなく、関わり方の目安としてご覧ください。")
                .FontSize(8.6f).LineHeight(1.5f).FontColor(p.SubInk);
        });
    }

    // --- ペア別 詳しい所見 -------------------------------------------------

    private static void AddPairDetailPages(IDocumentContainer container, PdfReportContext c, string family,
        IReadOnlyList<MayaFamilyPair> pairs)
    {
        var p = c.Palette;
        // At most MaxPairDetails pairs are kept, taken in the order BuildPairs produced them.
        // Shorter lists are shown whole.
        var shown = pairs.Take(MaxPairDetails).ToList();
        ToolsPdfCommon.AddPage(container, c, family, column =>
        {
            PdfReportComponents.AddHeading(column, c, "ペア別　相性の詳しい所見",
                $"{shown.Count}組・関係種別／色と音の関係／総合と家族のスコア（独自指標）");

            foreach (var pair in shown)
            {
                // ShowEntire stops a pair block from being split across a page break, so a block
                // that does not fit moves as a whole to the next page.
                column.Item().PaddingTop(12).ShowEntire().Column(block =>
                {
                    block.Item().Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8).Row(row =>
                    {
                        row.RelativeItem().Text(pair.NameA + "　×　" + pair.NameB).FontSize(12).Bold()
                            .FontColor(p.Navy);
                        row.AutoItem().Text(
                                $"{MayaFamilyMatrixBuilder.GradeSymbol(pair.Overall)}　総合{pair.Overall}点")
                            .FontSize(12).Bold().FontColor(p.Enji);
                    });
                    block.Item().PaddingTop(5)
                        .Text($"{pair.NameA}は{pair.CardA.KinLabel}（{pair.CardA.SealName}・{pair.CardA.ToneLabel}）、{pair.NameB}は{pair.CardB.KinLabel}（{pair.CardB.SealName}・{pair.CardB.ToneLabel}）。")
                        .FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);
                    block.Item().PaddingTop(2)
                        .Text($"関係種別　{pair.RelationLabel}　／　色の関係　{pair.ColorRelationLabel}　／　音の関係　{pair.ToneRelationLabel}")
                        .FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);
                    block.Item().PaddingTop(2)
                        .Text($"家族としてのスコア　{pair.Family}点　／　友情　{pair.Friendship}点　／　恋愛・パートナー　{pair.Love}点")
                        .FontSize(8.6f).LineHeight(1.5f).FontColor(p.SubInk);
                    // The comment line is omitted when the relation text is null, empty or only
                    // whitespace.
                    if (!string.IsNullOrWhiteSpace(pair.RelationText))
                        block.Item().PaddingTop(4).Text("ひとこと　" + pair.RelationText).FontSize(8.4f)
                            .LineHeight(1.5f).FontColor(p.Ink);
                });
            }

            // The truncation note appears only when pairs were actually dropped, that is, when
            // there are more than MaxPairDetails of them.
            if (pairs.Count > MaxPairDetails)
                column.Item().PaddingTop(12)
                    .Text($"※ 組み合わせが多いため、ペア詳細は{MaxPairDetails}組まで掲載しています。全体のご関係は前ページの相性マトリクスをご覧ください。")
                    .FontSize(8.4f).FontColor(p.SubInk);
        });
    }

    // --- 年回りキン一覧（家族の年回りキン横断） --------------------------------

    private static void AddTimelinePage(IDocumentContainer container, PdfReportContext c, string family,
        IReadOnlyList<MayaFamilyTimelineRow> timeline)
    {
        var p = c.Palette;
        // The start year comes from the first cell of the first row. An empty timeline or an empty
        // first row throws before any page is added.
        var fromYear = timeline[0].Cells[0].Year;
        ToolsPdfCommon.AddPage(container, c, family, column =>
        {
            PdfReportComponents.AddHeading(column, c, "家族の年回りキン一覧",
                $"{fromYear}年から12年間・誰がいつ黒キンの年を迎えるかをまとめて確認できる一覧");

            column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.2f)).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(70);
                    // The header and the column layout assume exactly 12 year cells per row. Cells
                    // fill the table in sequence, so a row with a different count would shift
                    // every later cell.
                    for (var i = 0; i < MayaFamilyMatrixBuilder.TimelineYears; i++) cd.RelativeColumn();
                });
                table.Header(h =>
                {
                    h.Cell().Background(p.Navy).Padding(4).Text("お名前").FontSize(7.8f).SemiBold()
                        .FontColor(Colors.White);
                    for (var i = 0; i < MayaFamilyMatrixBuilder.TimelineYears; i++)
                        h.Cell().Background(p.Navy).Padding(3).AlignCenter()
                            .Text((fromYear + i).ToString())
                            .FontSize(7f).FontColor(Colors.White);
                });
                // Rows keep the timeline's order and use the same zebra shading as the other
                // tables, with odd indices on Washi.
                for (var r = 0; r < timeline.Count; r++)
                {
                    var row = timeline[r];
                    var bg = r % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                        .Text(row.Name).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                    foreach (var cell in row.Cells)
                    {
                        // A cell with no kin number shows a dash. The footnote says this covers
                        // years before birth and beyond age 104. Otherwise the number is shown,
                        // with ● appended in gap years: a value of 120 with IsGap shows "120●".
                        var text = cell.KinNumber.HasValue ? $"{cell.KinNumber}{(cell.IsGap ? "●" : "")}" : "―";
                        // Gap-year cells override the row's zebra background with grey and switch
                        // to the Enji text colour, so they stand out across rows.
                        table.Cell().Background(cell.IsGap ? "#E9E9E9" : bg).BorderBottom(0.6f)
                            .BorderColor(p.Line).Padding(3).AlignCenter().Text(text).FontSize(8.4f)
                            .FontColor(cell.IsGap ? p.Enji : p.Ink);
                    }
                }
            });

            column.Item().PaddingTop(8)
                .Text("※ 数字はその年の誕生日で切り替わる年回りキンの番号、●＝黒キンの年です（誕生前・104歳を超える年は―）。ご家族どうしで黒キンの年が重なる年・重ならない年を知り、お互いを労わり合う目安としてご覧ください。")
                .FontSize(8.4f).LineHeight(1.5f).FontColor(p.SubInk);
        });
    }
}
