/*
 * Builds a yearly kin-calendar PDF for one client and returns the saved path, file size, page
 * count, time and a status message. Export checks the build edition and inputs, builds one
 * MayaYearCalendar, then hands that same calendar and context to four page builders. The order of
 * those four calls is the order of the pages. Every page reads only from the calendar, so all of
 * the day and kin data is worked out once, before any layout starts.
 */
using System;
using System.IO;
using System.Linq;
using FortuneKit.Pdf;
using MayaPro.Application.Operations;
using MayaPro.Core;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>ツォルキン暦PDF。年＋出生データ（＋鑑定者）から完全生成。Premium専用機能。</summary>
public sealed class MayaCalendarPdfExporter : IMayaCalendarPdfExporter
{
    public MayaCalendarPdfResult Export(MayaCalendarPdfRequest request)
    {
        // A non-premium build returns early, before validation, with an empty path, zero size and
        // zero pages, and writes no file.
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            return new MayaCalendarPdfResult(
                "",
                0,
                0,
                System.DateTimeOffset.Now,
                MayaProTools.PremiumOnlyMessage("ツォルキン暦PDF"));
        }
        // Validation runs before anything is built, so a bad name or directory never leads to
        // calendar work or a partial file.
        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);
        var c = ToolsPdfCommon.CreateContext(request.Practitioner, request.IsTrial, request.DesignThemeId);
        // This single result feeds every page, so all pages show the same counting method and the
        // same oracle days.
        var cal = MayaCalendarBuilder.Build(request.Profile, request.Settings, request.Year);
        var name = request.CustomerName;
        var document = Document.Create(container =>
        {
            AddOverviewPage(container, c, name, cal);
            AddMonthGridPage(container, c, name, cal);
            AddKinTablePages(container, c, name, cal);
            AddOracleDaysPage(container, c, name, cal);
        });
        // The timestamp is taken to the second, so repeat exports for the same client and year get
        // different names unless they fall in the same second.
        var outputPath = Path.Combine(
            request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName($"{ToolsPdfCommon.SafeName(name)}_{DateTime.Now:yyyyMMdd_HHmmss}_ツォルキン暦_{request.Year}年.pdf"));
        document.GeneratePdf(outputPath);
        var fileInfo = new FileInfo(outputPath);
        // The size and page count are read from the file just written, so they must come after
        // GeneratePdf.
        return new MayaCalendarPdfResult(outputPath, fileInfo.Length, PdfPageCounter.Count(outputPath), DateTimeOffset.Now,
            $"ツォルキン暦（{request.Year}年・{cal.LeapModeLabel}）を作成しました。");
    }

    private static void AddOverviewPage(IDocumentContainer container, PdfReportContext c, string name, MayaYearCalendar cal)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"ツォルキン暦\u3000{cal.Year}年",
                "毎日のキンと、出生キンとの関係のある日・黒キンの日");
            column.Item().PaddingTop(14).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(120);
                    cd.RelativeColumn();
                });
                PdfReportComponents.AddKeyValueRow(table, c, "お名前", name + " 様");
                PdfReportComponents.AddKeyValueRow(table, c, "出生キン", ToolsPdfCommon.Summary(cal.BirthCard));
                PdfReportComponents.AddKeyValueRow(table, c, "オラクル5点",
                    string.Join("\u3000", cal.Oracle.Select(o => $"{o.Role}＝{o.Card.KinLabel}")));
                PdfReportComponents.AddKeyValueRow(table, c, "採用した閏日方式", cal.LeapModeLabel);
                // The count comes from the built days themselves, for example 366 in a leap year,
                // rather than from the calendar rules.
                PdfReportComponents.AddKeyValueRow(table, c, "この年の日数", $"{cal.Days.Count}日（{(cal.IsLeapYear ? "閏年" : "平年")}）");
                PdfReportComponents.AddKeyValueRow(table, c, "オラクル5点の日", $"{cal.OracleDays.Count}日");
                // Dark-kin days are counted by scanning every day, so a kin that falls twice in
                // the year is counted twice.
                PdfReportComponents.AddKeyValueRow(table, c, "黒キンの日", $"{cal.Days.Count(d => d.Kin.IsGap)}日");
                PdfReportComponents.AddKeyValueRow(table, c, "作成日", System.DateTime.Now.ToString("yyyy年M月d日"));
            });
            column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
            {
                box.Item().Text("印の見かた").FontSize(11).SemiBold().FontColor(p.Navy);
                // The figure of about 1.4 is the year length over 260: 365/260 ≈ 1.40, and 366/260
                // ≈ 1.41.
                box.Item().PaddingTop(4).Text(
                    "◎＝出生キンから見たオラクル5点（運命・ガイド・類似・反対・神秘）のキンに当たる日。\n" +
                    "●＝黒キンの日。\n" +
                    "月別キン一覧は、その日のキン番号（1〜260）を並べたものです。260日表では、260のキンそれぞれが" +
                    $"{cal.Year}年のどの日に当たるかを引けます（同じキンは約1.4回巡ります）。"
                ).FontSize(9.8f).LineHeight(1.6f);
            });
            column.Item().PaddingTop(12).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
            {
                box.Item().Text("閏日の扱い（2方式の併記）").FontSize(11).SemiBold().FontColor(p.Navy);
                // Only in a leap year does the text point to the other method's kins on the last
                // page, since otherwise both methods give the same kin.
                box.Item().PaddingTop(4).Text(
                    cal.IsLeapYear
                    ? $"{cal.Year}年は閏年です。2月29日〜3月31日は、閏日を数えるかどうかで2方式のキンが1つずれます。本書は" +
                      $"「{cal.LeapModeLabel}」で表示し、" +
                      $"もう一方の「{cal.OtherLeapModeLabel}」でのキンを最終頁に併記しています。"
                    : $"{cal.Year}年は閏年ではないため、閏日の2方式でキンは同じです。本書は「{cal.LeapModeLabel}」で表示しています。"
                ).FontSize(9.8f).LineHeight(1.6f);
            });
        });
    }

    private static void AddMonthGridPage(IDocumentContainer container, PdfReportContext c, string name, MayaYearCalendar cal)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"月別キン一覧\u3000{cal.Year}年", "日ごとのキン番号。◎＝オラクル5点の日、●＝黒キンの日");
            // The grid has one fixed 24-point day column and twelve equal month columns, so every
            // row must add exactly 13 cells.
            column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.1f)).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(24);
                    for (var m = 0; m < 12; m++) cd.RelativeColumn();
                });
                t.Header(h =>
                {
                    h.Cell().Background(p.Navy).Padding(2.5f).AlignCenter().Text("日").FontSize(8).SemiBold().FontColor(Colors.White);
                    for (var m = 1; m <= 12; m++)
                        h.Cell().Background(p.Navy).Padding(2.5f).AlignCenter().Text($"{m}月").FontSize(8).SemiBold().FontColor(Colors.White);
                });
                // Each date is a dictionary key, so cal.Days must hold each date once; a repeated
                // date makes ToDictionary throw.
                var byDate = cal.Days.ToDictionary(d => d.Date);
                // The grid is filled row by row, 31 rows by 13 cells, and cells flow left to right
                // in the table.
                for (var day = 1; day <= 31; day++)
                {
                    t.Cell().Background(p.Washi).BorderBottom(0.4f).BorderColor(p.Line).Padding(2).AlignCenter().Text(day.ToString()).FontSize(7.8f).SemiBold();
                    for (var m = 1; m <= 12; m++)
                    {
                        // Dates that don't exist, such as 30 February, still get a grey empty cell
                        // to keep the columns aligned.
                        if (day > DateTime.DaysInMonth(cal.Year, m))
                        {
                            t.Cell().Background("#F4F4F4").BorderBottom(0.4f).BorderColor(p.Line).Padding(2).Text("");
                            continue;
                        }
                        // This lookup throws if any real date of the year is missing from
                        // cal.Days.
                        var entry = byDate[new DateOnly(cal.Year, m, day)];
                        var mark = entry.IsOracleDay ? "◎" : "";
                        // Both marks can appear together, giving "◎●" on an oracle day that is
                        // also a dark-kin day.
                        mark += entry.Kin.IsGap ? "●" : "";
                        // The oracle shade wins over the dark-kin grey when a day is both.
                        var background = entry.IsOracleDay ? p.Washi : entry.Kin.IsGap ? "#E4E4E4" : "#FFFFFF";
                        var cell = t.Cell().Background(background).BorderBottom(0.4f).BorderColor(p.Line).Padding(2).AlignCenter()
                            .Text($"{entry.Kin.KinNumber}{mark}").FontSize(7.6f);
                        // Bold and the accent colour are added after the text is made, and only on
                        // oracle days.
                        if (entry.IsOracleDay) cell.SemiBold().FontColor(p.Enji);
                    }
                }
            });
            column.Item().PaddingTop(6).Text("閏年の2月29日〜3月31日は、閏日の方式でキンが変わります。他方式のキンは最終頁に併記しています。")
                .FontSize(8.6f).FontColor(p.SubInk);
        });
    }

    private static void AddKinTablePages(IDocumentContainer container, PdfReportContext c, string name, MayaYearCalendar cal)
    {
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"260日表\u3000{cal.Year}年", "260のキンそれぞれが当たる日（●＝黒キン）。◎の行はオラクル5点のキン");
            // Each kin row becomes six strings in the same order as the six columns below. An
            // empty date list shows an em dash, and a mark gets a "◎" prefix.
            var body = cal.KinRows.Select(r => new[]
            {
                $"キン{r.KinNumber}{(r.IsGap ? "●" : "")}", r.SealName, r.ToneLabel, r.ColorName,
                r.Dates.Count == 0 ? "—" : string.Join("・", r.Dates),
                r.Mark.Length == 0 ? "" : "◎" + r.Mark
            }).ToList();
            ToolsPdfCommon.DataTable(column, c,
                new[] { ("キン", 52f), ("紋章", 76f), ("音", 34f), ("色", 28f), ("当たる日", 0f), ("印", 48f) },
                body,
                fontSize: 8, background: i => cal.KinRows[i].Mark.Length > 0 ? c.Palette.Washi : cal.KinRows[i].IsGap ? "#F0F0F0" : "#FFFFFF",
                8f, "該当する日はありません。");
        });
    }

    private static void AddOracleDaysPage(IDocumentContainer container, PdfReportContext c, string name, MayaYearCalendar cal)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "オラクル5点の日と閏日の併記", $"{cal.Year}年に、出生キンのオラクル5点のキンへ当たる日");
            // Each oracle day fills the four columns in order: date, kin with any dark mark, seal
            // and tone, and role.
            var body = cal.OracleDays.Select(d => new[] { d.DateLabel, d.Kin.KinLabel + (d.Kin.IsGap ? "●" : ""), d.Kin.SealName + "・" + d.Kin.ToneLabel, d.OracleRole }).ToList();
            ToolsPdfCommon.DataTable(column, c,
                new[] { ("日付", 112f), ("キン", 56f), ("紋章・音", 0f), ("役割", 56f) }, body, 9.2f, null, 8f,
                "この年には、オラクル5点のキンに当たる日がありません。");

            // With no affected days, the whole side-by-side section, heading and note included, is
            // left out.
            if (cal.AffectedDays.Count > 0)
            {
                column.Item().PaddingTop(16).Text($"閏日の併記（{cal.LeapModeLabel}と{cal.OtherLeapModeLabel}）").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(2).Text(
                    $"閏年の2月29日〜3月31日（{cal.AffectedDays.Count}日）は2方式でキンが1つずれます。本書は{cal.LeapModeLabel}で表示しています。")
                    .FontSize(9.2f).FontColor(p.SubInk);
                // Each affected date shows the kin under the chosen method next to the kin under
                // the other method.
                var affected = cal.AffectedDays.Select(a => new[] { $"{a.Date.Month}月{a.Date.Day}日（{a.Weekday}）", $"キン{a.AdoptedKin}", $"キン{a.OtherKin}" }).ToList();
                ToolsPdfCommon.DataTable(column, c,
                    new[] { ("日付", 112f), (cal.LeapModeLabel + "（採用）", 0f), (cal.OtherLeapModeLabel + "（併記）", 0f) }, affected, 8.6f, null, 4f,
                    "該当する日はありません。");
            }

            // The disclaimer always closes the document, after the optional leap section. It is
            // the profile's own text followed by two fixed lines.
            column.Item().PaddingTop(14).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
            column.Item().PaddingTop(4).Text(c.Profile.Disclaimer +
                "\n・日ごとのキンは暦の目安であり、結果を保証するものではありません。" +
                "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                .FontSize(9.4f).LineHeight(1.55f);
        });
    }
}
