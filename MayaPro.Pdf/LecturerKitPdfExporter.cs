/*
 * Builds one PDF holding a student worksheet followed by a teacher answer edition, and reports
 * where it was written. Export checks the build and the request, then works out the level label
 * and the masked-field count once. It calls the four page builders twice in the same order, first
 * with reveal false and then with reveal true. The two halves therefore share one layout and
 * differ only in what is blanked or highlighted. After QuestPDF writes the file, its size and page
 * count are read back from disk for the result.
 */
using System;
using System.IO;
using System.Linq;
using MayaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>
/// 講師キットPDF（体験授業用）。受講生用ワークシート（伏せた項目を空欄にしたもの・
/// ヒント・選択式練習問題）と、講師用の解答編を1つのPDFに出力する。
/// </summary>
public sealed class LecturerKitPdfExporter
    : ILecturerKitPdfExporter
{
    /// <summary>
    /// Printed at the foot of both cover pages.
    /// </summary>
    private const string UsageNote = "※ 本教材は受講生への配布可。教材そのものの転売はご遠慮ください。";

    public LecturerKitPdfResult Export(LecturerKitPdfRequest request)
    {
        // Non-premium builds return at once with an empty path, zero size, zero page and masked
        // counts, and the premium-only message, so no file is written and the request is not
        // checked.
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            return new LecturerKitPdfResult("", 0, 0, 0, DateTimeOffset.Now,
                MayaProTools.PremiumOnlyMessage("講師キットPDF"));
        }

        ToolsPdfCommon.Validate("講師キット", request.OutputDirectory);
        // At least one field is required, while hints and quiz may be empty because their pages
        // are then skipped.
        if (request.Fields.Count == 0)
            throw new ArgumentException("Fields are required.", nameof(request));

        // The same context, and so the same palette, is passed to every page of both halves.
        var context = ToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        // Any level other than Intermediate gets the 初級 label, which appears on the covers, in the
        // file name and in the result message.
        string levelLabel = request.Level == LecturerKitLevel.Intermediate ? "中級" : "初級";
        // Counted once so both covers and the result report the same number, for example three
        // masked fields out of five give 3.
        int maskedCount = request.Fields.Count(f => f.IsMasked);
        var document = Document.Create(container =>
        {
            // 受講生用ワークシート（＿空欄）
            AddCoverPage(container, context, request, levelLabel, maskedCount, isAnswerHalf: false);
            AddFieldsPage(container, context, request, reveal: false);
            AddHintPage(container, context, request, reveal: false);
            AddQuizPage(container, context, request, reveal: false);
            // 解答編（講師用）── 同じ構成のまま空欄に答えを入れる。
            AddCoverPage(container, context, request, levelLabel, maskedCount, isAnswerHalf: true);
            AddFieldsPage(container, context, request, reveal: true);
            AddHintPage(container, context, request, reveal: true);
            AddQuizPage(container, context, request, reveal: true);
        });

        // The name joins the material label, the birth date as yyyyMMdd, the level label and the
        // current time to the second, and then passes the whole name through MakeSafeFileName; two
        // exports with equal inputs in the same second produce the same path.
        var path = Path.Combine(request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName(
                $"{request.MaterialLabel}_{request.Birth:yyyyMMdd}_{levelLabel}_{DateTime.Now:yyyyMMdd_HHmmss}_講師キット.pdf"));
        document.GeneratePdf(path);
        // Read from the written file because the total varies: the hint and quiz pages are left
        // out of both halves when their lists are empty.
        int pageCount = PdfPageCounter.Count(path);
        return new LecturerKitPdfResult(path, new FileInfo(path).Length, pageCount,
            maskedCount, DateTimeOffset.Now,
            $"講師キットPDF（{levelLabel}・穴埋め{maskedCount}箇所・{pageCount}頁）を作成しました。");
    }

    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext context,
        LecturerKitPdfRequest request,
        string levelLabel,
        int maskedCount,
        bool isAnswerHalf)
    {
        var palette = context.Palette;
        PlainPagePdfCommon.PlainPage(container, context, column =>
        {
            PdfReportComponents.AddHeading(column, context,
                "マヤ暦（ツォルキン）\u3000講師キット",
                isAnswerHalf ? "解答編（講師用）" : "ワークシート（受講生用）");

            column.Item().PaddingTop(20).Table(table =>
            {
                table.ColumnsDefinition(cd => { cd.ConstantColumn(110); cd.RelativeColumn(); });
                PdfReportComponents.AddKeyValueRow(table, context, "教材ラベル", request.MaterialLabel);
                // The suffix is chosen by a Beginner check, so Beginner lists only the Kin number
                // and every other level lists the full set of masked items.
                PdfReportComponents.AddKeyValueRow(table, context, "穴埋めレベル",
                    levelLabel + (request.Level == LecturerKitLevel.Beginner
                        ? "（キン番号のみ伏せる）"
                        : "（キン番号・太陽の紋章・銀河の音・色・波・城・オラクル4点を伏せる）"));
                PdfReportComponents.AddKeyValueRow(table, context, "穴埋め箇所数", $"{maskedCount}箇所");
                PdfReportComponents.AddKeyValueRow(table, context, "閏日の方式", request.LeapModeLabel);
                // Uses the current local date at export time, not the birth date.
                PdfReportComponents.AddKeyValueRow(table, context, "作成日", $"{DateTime.Now:yyyy年M月d日}");
            });

            // Name and lesson-date blanks appear only on the worksheet cover.
            if (!isAnswerHalf)
            {
                column.Item().PaddingTop(28).Text("氏名\u3000＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿").FontSize(11f);
                column.Item().PaddingTop(10).Text("受講日\u3000\u3000\u3000\u3000年\u3000\u3000月\u3000\u3000日").FontSize(11f);
            }

            // The boxed instruction differs by half: a grading note in the answer edition, fill-in
            // directions on the worksheet.
            column.Item().PaddingTop(30)
                .Background(palette.Washi)
                .Border(1f, Unit.Point).BorderColor(palette.Line)
                .Padding(10)
                .Text(isAnswerHalf
                    ? "この解答編は講師の採点用です。受講生にお渡しの際は、答え合わせの段階でご利用ください。"
                    : "空欄（＿）を、ヒントと練習問題を参考に埋めてください。空欄以外の値は手がかりとしてそのまま使えます。")
                    .LineHeight(1.6f).FontSize(9.6f);

            column.Item().PaddingTop(16).Text(UsageNote)
                .FontSize(8.6f).FontColor(palette.SubInk);
        });
    }

    private static void AddFieldsPage(
        IDocumentContainer container,
        PdfReportContext context,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        var palette = context.Palette;
        PlainPagePdfCommon.PlainPage(container, context, column =>
        {
            PdfReportComponents.AddHeading(column, context,
                "出生キン\u3000穴埋めシート",
                $"生年月日 {ToolsPdfCommon.Fmt(request.Birth)}" + (reveal ? "（解答）" : ""));

            column.Item().PaddingTop(14).Text("キン番号\u3000―\u3000マヤ暦のすべての判断の起点")
                .FontSize(11.5f).SemiBold().FontColor(palette.Navy);

            column.Item().PaddingTop(6).Table(table =>
            {
                table.ColumnsDefinition(cd => { cd.ConstantColumn(170); cd.RelativeColumn(); });
                table.Header(h =>
                {
                    PlainPagePdfCommon.HeaderCell(h, palette, "項目", 9.5f);
                    PlainPagePdfCommon.HeaderCell(h, palette, "値", 9.5f);
                });
                for (int i = 0; i < request.Fields.Count; i++)
                {
                    var field = request.Fields[i];
                    // Odd row indexes get the washi background and even ones white, so row 0 is
                    // white and row 1 washi.
                    string bg = i % 2 == 1 ? palette.Washi : "#FFFFFF";
                    table.Cell().Background(bg)
                        .BorderBottom(0.8f).BorderColor(palette.Line)
                        .Padding(6).Text(field.Label).FontSize(10).SemiBold();
                    // 伏せた箇所はアンダーラインの空欄表記。解答編では同じ欄に答えを表示する。
                    bool showBlank = field.IsMasked && !reveal;
                    // When showBlank is true the cell prints the underscore blank, which happens
                    // only for masked fields on the worksheet; unmasked fields show their answer
                    // in both halves as clues, and masked fields show theirs in the answer
                    // edition, coloured Enji.
                    table.Cell().Background(bg)
                        .BorderBottom(0.8f).BorderColor(palette.Line)
                        .Padding(6)
                        .Text(showBlank ? "\u3000\u3000＿＿＿＿＿＿\u3000\u3000" : field.Answer)
                        .FontSize(10.5f).SemiBold()
                        .FontColor(field.IsMasked && reveal ? palette.Enji : palette.Ink);
                }
            });
        });
    }

    private static void AddHintPage(
        IDocumentContainer container,
        PdfReportContext context,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        // Returns before PlainPage so no empty page is added, and because the same check runs for
        // both halves they stay parallel.
        if (request.HintSteps.Count == 0) return;
        var palette = context.Palette;
        PlainPagePdfCommon.PlainPage(container, context, column =>
        {
            PdfReportComponents.AddHeading(column, context,
                reveal ? "計算のなぜ\u3000解説" : "計算のなぜ\u3000ヒント",
                reveal ? "各ステップの式・値と、やさしい解説" : "式や値はワークシート側では伏せています。まず自分で導いてみましょう");
            foreach (var step in request.HintSteps)
            {
                // ShowEntire keeps each step block on one page instead of splitting it across a
                // page break.
                column.Item().PaddingTop(12).ShowEntire().Column(block =>
                {
                    block.Item().Text($"{step.No}．{step.Title}")
                        .FontSize(11).SemiBold().FontColor(palette.Navy);
                    // The formula appears only in the answer edition, while the explanation below
                    // is printed in both halves.
                    if (reveal)
                    {
                        block.Item().PaddingTop(3)
                            .Background(palette.Washi).Padding(6)
                            .Text(step.Formula).FontSize(9.4f).SemiBold()
                            .LineHeight(1.5f).FontColor(palette.Enji);
                    }
                    block.Item().PaddingTop(4).Text(step.Explanation)
                        .FontSize(9.5f).LineHeight(1.6f).FontColor(palette.Ink);
                });
            }
        });
    }

    private static void AddQuizPage(
        IDocumentContainer container,
        PdfReportContext context,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        // Skipped entirely when there is no quiz, as the hint page is.
        if (request.Quiz.Count == 0) return;
        var palette = context.Palette;
        PlainPagePdfCommon.PlainPage(container, context, column =>
        {
            PdfReportComponents.AddHeading(column, context,
                reveal ? "練習問題\u3000解答" : "練習問題",
                $"{request.Quiz.Count}問\u3000選択式");
            foreach (var q in request.Quiz)
            {
                column.Item().PaddingTop(12).ShowEntire().Column(block =>
                {
                    block.Item().Text($"問{q.No}．{q.Question}")
                        .FontSize(10.6f).SemiBold().FontColor(palette.Navy);
                    foreach (var choice in q.Choices)
                    {
                        // Correct choices are flagged and coloured only in the answer edition, so
                        // all choices look the same on the worksheet.
                        bool correct = reveal && choice.IsCorrect;
                        block.Item().PaddingTop(2).PaddingLeft(10)
                            .Text($"{choice.Label}\u3000{choice.Text}"
                                + (correct ? "\u3000←正解" : ""))
                            .FontSize(9.8f)
                            .FontColor(correct ? palette.Enji : palette.Ink);
                    }
                    // Explanations are printed only in the answer edition.
                    if (reveal)
                    {
                        block.Item().PaddingTop(4)
                            .Text($"解説\u3000{q.Explanation}")
                            .FontSize(9f).FontColor(palette.SubInk).LineHeight(1.55f);
                    }
                });
            }
        });
    }
}
