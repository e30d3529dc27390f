/*
 * Builds a one-day preparation PDF from a request of appointments, writes it into the requested
 * output directory, and returns the file path, byte size, page count and a summary message. On
 * non-premium builds Export returns early with a premium-only message. Otherwise it validates the
 * directory and creates one report context that every page builder shares. Appointments are sorted
 * by scheduled time and each one gets its own page from AddAppointmentPage. A day with no
 * appointments gets a single AddEmptyDayPage page instead. AddCompactRow draws the key/value rows
 * used by both appointment tables.
 */
using System;
using System.IO;
using FortuneKit.Pdf;
using System.Linq;
using MayaPro.Application.Operations;
using MayaPro.Core;
using MayaPro.Rulesets;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

public sealed class PrepSheetPdfExporter : IPrepSheetPdfExporter
{
    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        // The premium check runs before validation and context creation, so non-premium builds
        // never touch the output directory, and the result reports zero bytes and zero pages.
        if (!ToolsPdfCommon.IsPremiumBuild)
            return new PrepSheetPdfResult(
                "",
                0,
                0,
                DateTimeOffset.Now,
                MayaProTools.PremiumOnlyMessage("鑑定準備シートPDF"));

        // Validation comes before any rendering, so a bad output directory fails before PDF
        // generation starts.
        ToolsPdfCommon.Validate("鑑定準備シート", request.OutputDirectory);
        // The context is built once and captured by every page, so all pages share the same
        // palette, trial flag and design theme.
        PdfReportContext context = ToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);

        Document document = Document.Create(container =>
        {
            // An empty appointment list still produces a one-page document that says no readings
            // are booked, rather than a PDF without pages.
            if (request.Appointments.Count == 0)
            {
                AddEmptyDayPage(container, context, request.TargetDate);
                return;
            }

            // Sorting by ScheduledAt makes the pages chronological whatever the input order. LINQ
            // OrderBy is stable, so appointments at the same time keep their input order.
            foreach (PrepSheetAppointmentInput appointment in request.Appointments
                .OrderBy(a => a.ScheduledAt))
            {
                AddAppointmentPage(container, context, request.TargetDate, appointment);
            }
        });

        // The name joins the target date with the current clock time to the second, so repeated
        // exports for the same target date get different names. MakeSafeFileName is applied to the
        // whole name before it is joined to the directory.
        string file = Path.Combine(
            request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName(
                $"{request.TargetDate:yyyyMMdd}_{DateTime.Now:HHmmss}_鑑定準備シート.pdf"));
        document.GeneratePdf(file);

        // The page count is read back from the written file, because one appointment's content can
        // run over more than one page. The message reports both the booking count and this page
        // count.
        int pages = PdfPageCounter.Count(file);
        return new PrepSheetPdfResult(
            file,
            new FileInfo(file).Length,
            pages,
            DateTimeOffset.Now,
            $"{request.TargetDate:yyyy年M月d日}の鑑定準備シートを作成しました（予約 {request.Appointments.Count} 件・{pages}頁）。");
    }

    /// <summary>
    /// Formats the date Japanese-style and appends the weekday from MayaToolsKit in full-width
    /// parentheses.
    /// </summary>
    private static string DateLabel(DateOnly d) => $"{d:yyyy年M月d日}（{MayaToolsKit.Weekday(d)}）";

    private static void AddEmptyDayPage(IDocumentContainer container, PdfReportContext c, DateOnly targetDate)
    {
        PdfPalette p = c.Palette;
        PlainPagePdfCommon.PlainPage(container, c, column =>
        {
            PdfReportComponents.AddHeading(column, c, "鑑定準備シート", DateLabel(targetDate));
            column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14)
                .Text("本日の鑑定予定はありません。").FontSize(11).LineHeight(1.6f);
        });
    }

    private static void AddAppointmentPage(IDocumentContainer container, PdfReportContext c,
        DateOnly targetDate, PrepSheetAppointmentInput a)
    {
        PdfPalette p = c.Palette;
        PlainPagePdfCommon.PlainPage(container, c, column =>
        {
            // The subtitle adds the start time with a trailing wave dash. ScheduledAt is converted
            // to local time before formatting, as it also is in the time row.
            PdfReportComponents.AddHeading(column, c, "鑑定準備シート", $"{DateLabel(targetDate)}　{a.ScheduledAt.LocalDateTime:HH:mm}〜");

            // ── 予約の要約ブロック ──
            column.Item().PaddingTop(8).Table(table =>
            {
                // A fixed 90-point label column, with the rest of the width given to values; the
                // birth-summary table uses the same layout.
                table.ColumnsDefinition(cd => { cd.ConstantColumn(90); cd.RelativeColumn(); });

                AddCompactRow(table, c, "お名前", $"{a.CustomerName} 様");
                AddCompactRow(table, c, "時刻", $"{a.ScheduledAt.LocalDateTime:HH:mm}");
                // A blank or whitespace-only theme or memo is shown as a dash, so the row never
                // prints empty.
                AddCompactRow(table, c, "メニュー", string.IsNullOrWhiteSpace(a.Theme) ? "—" : a.Theme);
                AddCompactRow(table, c, "予約メモ", string.IsNullOrWhiteSpace(a.Memo) ? "—" : a.Memo);
            });

            // The influence sections need both the snapshot and the birth summary. If either is
            // missing, the page shows only the booking table, a notice and the memo box, and a
            // supplied UnmatchedReason replaces the default notice.
            if (a.Snapshot is null || a.BirthSummary is null)
            {
                // 顧客DBに一致が無い場合は予約情報のみ。
                column.Item().PaddingTop(12).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .Text(a.UnmatchedReason
                        ?? "この方は出生キンが未登録（顧客DBに氏名が一致する登録がありません）のため、予約情報のみを表示しています。")
                    .FontSize(9.8f).LineHeight(1.5f).FontColor(p.SubInk);
            }
            else
            {
                MayaCockpitSnapshot snapshot = a.Snapshot;

                // ── 出生キンのサマリー（ライブ鑑定と同じ要約）──
                column.Item().PaddingTop(10).Element(e => OfficePdfCommon.SectionTitle(e, c, "出生キンのサマリー（ライブ鑑定コックピットと同じ要約）", 11));
                column.Item().PaddingTop(4).Table(table =>
                {
                    table.ColumnsDefinition(cd => { cd.ConstantColumn(90); cd.RelativeColumn(); });

                    AddCompactRow(table, c, "出生キン", a.BirthSummary);
                    AddCompactRow(table, c, "オラクル5点", a.OracleSummary ?? "—");
                    // Each influence row follows the same pattern: a kin or wave summary from the
                    // snapshot, then its relation label to the birth kin or oracle.
                    AddCompactRow(table, c, "今年", $"{snapshot.Age}歳の年回りキンは{ToolsPdfCommon.Summary(snapshot.YearKin)}。出生キンとの関係：{snapshot.YearRelationLabel}");
                    AddCompactRow(table, c, "今月", $"{snapshot.MonthLabel}の主波は{snapshot.MonthMainWaveLabel}。出生オラクルとの関係：{snapshot.MonthMainRelationLabel}");
                    AddCompactRow(table, c, "当日のキン", $"{snapshot.Today.DateLabel}　{ToolsPdfCommon.Summary(snapshot.Today.Kin)}。出生キンとの関係：{snapshot.Today.RelationLabel}");
                });

                // ── 前回鑑定の要点・直近の転機 ──
                column.Item().PaddingTop(10).Element(e => OfficePdfCommon.SectionTitle(e, c, "前回鑑定の要点", 11));
                column.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).Column(inner =>
                {
                    // A null LastReadingSummary prints a possible-first-visit notice instead. The
                    // note line below is added only when a note summary exists.
                    inner.Item().Text(a.LastReadingSummary is null
                        ? "前回の鑑定履歴は見つかりませんでした（初回の可能性があります）。"
                        : "前回鑑定：" + a.LastReadingSummary)
                        .FontSize(9.4f).FontColor(p.Ink);
                    if (a.LastCockpitNoteSummary is not null)
                    {
                        inner.Item().PaddingTop(3).Text("直近の鑑定メモ：" + a.LastCockpitNoteSummary)
                            .FontSize(9).LineHeight(1.4f).FontColor(p.SubInk);
                    }
                });

                column.Item().PaddingTop(10).Element(e => OfficePdfCommon.SectionTitle(e, c, "直近の転機（3件まで）", 11));
                // An empty change list prints a single line in place of an empty table. Otherwise
                // every entry is printed in the order given.
                if (a.RecentChanges.Count == 0)
                {
                    column.Item().PaddingTop(4).Text("この期間に年回りキンの切替わり（誕生日）はありません。").FontSize(9.4f).FontColor(p.SubInk);
                }
                else
                {
                    column.Item().PaddingTop(4).Table(table =>
                    {
                        // The three columns are date, kind in semi-bold navy, and title. Upcoming
                        // entries get a suffix that marks them as planned.
                        table.ColumnsDefinition(cd => { cd.ConstantColumn(76); cd.ConstantColumn(96); cd.RelativeColumn(); });

                        foreach (PrepSheetChange change in a.RecentChanges)
                        {
                            table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                .Text($"{change.Date:yyyy/M/d}").FontSize(8.4f);
                            table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                .Text(change.Kind).SemiBold().FontSize(8.4f).FontColor(p.Navy);
                            table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                .Text(change.Title + (change.IsUpcoming ? "（予定）" : "")).FontSize(8.4f);
                        }
                    });
                }
            }

            // ── 当日のメモ欄 ──
            column.Item().PaddingTop(10).Element(e => OfficePdfCommon.SectionTitle(e, c, "当日の話題メモ", 11));
            // A fixed 90-point-high bordered box left blank for handwriting. It appears on every
            // appointment page, whether or not the client matched.
            column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(90)
                .Padding(8).Text("")
                .FontSize(10);
        });
    }

    /// <summary>
    /// Each call adds exactly two cells, so in the two-column tables each call fills one row: a
    /// shaded key cell followed by the value cell.
    /// </summary>
    private static void AddCompactRow(TableDescriptor table, PdfReportContext c, string key, string value)
    {
        table.Cell().Background(c.Palette.Washi).BorderBottom(1).BorderColor(c.Palette.Line).Padding(4)
            .Text(key).SemiBold().FontSize(9.4f);
        table.Cell().BorderBottom(1).BorderColor(c.Palette.Line).Padding(4)
            .Text(value).FontSize(9.4f);
    }
}
