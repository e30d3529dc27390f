/*
 * Builds a yearly planner PDF for one client and writes it to the requested directory, only in the
 * premium build. Export validates the request, builds the context and the planner data once, then
 * adds pages in a fixed order: cover, year start page, wave list, one page per entry of the data's
 * months, and a closing review page. Every page helper receives the same context and customer
 * name, so all pages share one palette and one header. After the file is written, Export reads it
 * back to report its size and page count.
 */
using FortuneKit.Pdf;
using MayaPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>マヤ暦 年間手帳PDF（13日ごとの波×20／年回りキン／12ヶ月のカレンダー／年間のオラクル・黒キンの日の記入欄）。</summary>
public sealed class MayaTechoPdfExporter : IMayaTechoPdfExporter
{
    /// <summary>
    /// Returns a result describing the written file, or, outside the premium build, a result with
    /// an empty path, zero size and zero pages that carries only the premium-only message.
    /// </summary>
    public MayaTechoPdfResult Export(MayaTechoPdfRequest request)
    {
        // This check comes before validation and data building, so a non-premium build does no
        // work and never touches the output directory.
        if (!ToolsPdfCommon.IsPremiumBuild)
            return new MayaTechoPdfResult("", 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("年間手帳PDF"));
        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);

        PdfReportContext c = ToolsPdfCommon.CreateContext(request.Practitioner, request.IsTrial, request.DesignThemeId);
        MayaTechoData d = MayaTechoBuilder.Build(request.Profile, request.Settings, request.Year);
        var name = request.CustomerName;
        // The leap mode label is computed once and reused on the cover, on the year start page and
        // in the result message, so all three always agree.
        string leap = MayaPro.Application.Readings.RationaleLabels.LeapModeLabel(request.Settings.LeapMode);

        var doc = Document.Create(container =>
        {
            PdfReportComponents.AddClassicCoverPage(container, c, name, $"{request.Year}年版", leap, new PdfReportComponents.ClassicCoverContent(
                "年　間　手　帳", "―　13日の波と、毎日のキンを手元に　―", "暦", $"{request.Year}年版　13日の波と日めくり",
                "本書はマヤ暦（ツォルキン）に基づく日々の目安です。"));
            AddYearStartPage(container, c, name, d, leap);
            AddWaveListPage(container, c, name, d);
            // One page is added per month in the order the builder returns them; the document has
            // no month page of its own making.
            foreach (var m in d.Months) AddMonthPage(container, c, name, d, m);
            AddMemoPage(container, c, name, d.Year);
        });
        // The whole file name passes through MakeSafeFileName, and it carries a timestamp to the
        // second plus the planner year.
        string path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName($"{ToolsPdfCommon.SafeName(name)}_{DateTime.Now:yyyyMMdd_HHmmss}_年間手帳_{request.Year}年.pdf"));
        doc.GeneratePdf(path);
        // Size and page count are read from the file on disk, so this must run after GeneratePdf
        // has finished writing it.
        return new MayaTechoPdfResult(path, new FileInfo(path).Length, PdfPageCounter.Count(path), DateTimeOffset.Now, $"年間手帳（{request.Year}年・{leap}）を作成しました。");
    }

    /// <summary>
    /// Adds the summary page: birth kin, the five oracle cards, the year kin for this year's
    /// birthday, the leap mode and yearly totals, then a usage note.
    /// </summary>
    private static void AddYearStartPage(IDocumentContainer container, PdfReportContext c, string name, MayaTechoData d, string leap)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"{d.Year}年のはじめに", $"{name} 様　{d.BirthCard.KinLabel}　{d.BirthCard.SealName}・{d.BirthCard.ToneLabel}");
            column.Item().PaddingTop(12).Table(table =>
            {
                table.ColumnsDefinition(cd => { cd.ConstantColumn(130); cd.RelativeColumn(); });
                PdfReportComponents.AddKeyValueRow(table, c, "出生キン", ToolsPdfCommon.Summary(d.BirthCard));
                PdfReportComponents.AddKeyValueRow(table, c, "オラクル5点", string.Join("\n", d.Oracle.Select(o => o.Role + "＝" + ToolsPdfCommon.Summary(o.Card))));
                // The birthday row shows the year kin only when year kin, age and birthday are all
                // present; if any one is null, the fixed explanatory text is shown instead.
                if (d.YearKin is { } yk && d.Age is { } age && d.Birthday is { } bday)
                    PdfReportComponents.AddKeyValueRow(table, c, $"{d.Year}年の誕生日", $"{bday.Month}月{bday.Day}日で{age}歳。年回りキンは{ToolsPdfCommon.Summary(yk)}。出生キンとの関係：{d.YearKinRelationLabel}。");
                else
                    PdfReportComponents.AddKeyValueRow(table, c, $"{d.Year}年の誕生日", "生まれる前、または104歳を超える年のため、年回りキンは出しません。");
                PdfReportComponents.AddKeyValueRow(table, c, "採用した閏日方式", leap);
                // Both yearly totals are sums over the month entries, so they count only days that
                // appear on the month pages.
                PdfReportComponents.AddKeyValueRow(table, c, "この年の黒キンの日", $"{d.Months.Sum(m => m.GapDayCount)}日");
                PdfReportComponents.AddKeyValueRow(table, c, "オラクル5点の日", $"{d.Months.Sum(m => m.OracleDays.Count)}日");
            });
            column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
            {
                box.Item().Text("この手帳の使い方").SemiBold().FontSize(11).FontColor(p.Navy);
                box.Item().PaddingTop(4).Text("マヤ暦（ツォルキン）では、キンが13日ごとに「ウェイブスペル（波）」を作り、20の波で260日を一巡します。次頁は20の波の主題の一覧、その後は月ごとのページです。月ページには、その月に巡る波、日ごとのキン、出生キンのオラクル5点に当たる日（◎）と黒キンの日（●）を載せています。\n月ページは西暦の月どおりで、波の区切りは月の途中で切り替わります（13日ごと）。").FontSize(9.8f).LineHeight(1.6f);
            });
        });
    }

    /// <summary>
    /// Adds one table row per wave row, marking waves that relate to the birth oracle.
    /// </summary>
    private static void AddWaveListPage(IDocumentContainer container, PdfReportContext c, string name, MayaTechoData d)
    {
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "13日の波×20　主題の一覧", "ウェイブスペル20種の主題の紋章と、出生オラクルとの関係");
            ToolsPdfCommon.DataTable(column, c,
                [("波", 46), ("主題の紋章", 90), ("色", 28), ("キン", 66), ("キーワード", 0), ("出生オラクルとの関係", 112)],
                d.WaveRows.Select(w => new[] { $"第{w.WavespellNo}波", w.SealName, w.ColorName, $"キン{w.StartKin}〜{w.EndKin}", w.Keyword, w.RelationLabel }).ToList(),
                9.2f,
                i => d.WaveRows[i].RelationLabel == "特別な関係なし" ? "#FFFFFF" : c.Palette.Washi,
                8, emptyText: "該当する日はありません。");
            column.Item().PaddingTop(8).Text("背景色の行は、波の主題の紋章が出生キンのオラクル（運命・ガイド・類似・反対・神秘）の紋章と重なる波です。").FontSize(8.8f).FontColor(c.Palette.SubInk);
        });
    }

    /// <summary>
    /// Adds a month page: a wave table, the main relation text, a Sunday-first calendar grid, lists
    /// of oracle and gap days, and memo lines.
    /// </summary>
    private static void AddMonthPage(IDocumentContainer container, PdfReportContext c, string name, MayaTechoData data, MayaTechoMonth m)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"{data.Year}年{m.Month}月", $"主波は{m.MainWaveLabel}。出生オラクルとの関係：{m.MainRelationLabel}");
            ToolsPdfCommon.DataTable(column, c,
                [("波", 0), ("期間", 100), ("日数", 34), ("黒キン", 38), ("出生オラクルとの関係", 90)],
                m.Waves.Select(w => new[] { w.WaveLabel ?? "", w.PeriodLabel, $"{w.DayCount}日", $"{w.GapDayCount}日", w.RelationLabel }).ToList(),
                8.4f, null, 6, emptyText: "該当する日はありません。");
            // The relation text line is left out when the text is null, empty or whitespace.
            if (!string.IsNullOrWhiteSpace(m.MainRelationText))
                column.Item().PaddingTop(5).Text(m.MainRelationText).FontSize(9).FontColor(p.SubInk).LineHeight(1.45f);

            // 日×曜日のカレンダー
            var firstDow = new DateOnly(data.Year, m.Month, 1).DayOfWeek;
            // DayOfWeek numbers Sunday as 0, matching the header order below, so lead equals the
            // number of blank cells before day 1; a month starting on Wednesday gets 3.
            int lead = (int)firstDow; // Sunday=0
            var cells = new List<MayaDayEntry?>();
            for (int i = 0; i < lead; i++) cells.Add(null);
            // The grid depends on m.Days running in date order from the 1st, because cells are
            // placed purely by position.
            cells.AddRange(m.Days);
            while (cells.Count % 7 != 0) cells.Add(null);
            column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.1f)).Table(t =>
            {
                t.ColumnsDefinition(cd => { for (int i = 0; i < 7; i++) cd.RelativeColumn(); });
                t.Header(h =>
                {
                    foreach (var dn in new[] { "日", "月", "火", "水", "木", "金", "土" })
                        h.Cell().Background(p.Navy).Padding(2.5f).AlignCenter().Text(dn).SemiBold().FontSize(8.4f).FontColor(Colors.White);
                });
                foreach (var cell in cells)
                {
                    // Padding cells get a fixed height and grey fill so the rows stay even.
                    if (cell is null) { t.Cell().Height(40).Background("#F7F7F7").Border(0.4f).BorderColor(p.Line).Text(""); continue; }
                    // An oracle day takes the Washi background even when it is also a gap day; the
                    // marks below still show both.
                    string bg = cell.IsOracleDay ? p.Washi : (cell.Kin.IsGap ? "#E9E9E9" : "#FFFFFF");
                    t.Cell().Height(40).Background(bg).Border(0.4f).BorderColor(p.Line).Padding(2).Column(cl =>
                    {
                        cl.Item().Row(r =>
                        {
                            r.RelativeItem().Text(cell.Date.Day.ToString()).SemiBold().FontSize(8.6f);
                            // The marks join, so a day that is both an oracle day and a gap day
                            // shows "◎●"; with neither, no mark item is added.
                            string mark = (cell.IsOracleDay ? "◎" : "") + (cell.Kin.IsGap ? "●" : "");
                            if (mark.Length > 0) r.AutoItem().Text(mark).FontSize(8.0f).FontColor(p.Enji);
                        });
                        cl.Item().AlignCenter().Text(cell.Kin.KinLabel).FontSize(7.8f);
                        cl.Item().AlignCenter().Text(cell.Kin.SealName).FontSize(6.8f).FontColor(p.SubInk);
                    });
                }
            });
            column.Item().PaddingTop(6).Text("◎＝出生キンのオラクル5点の日　●＝黒キンの日").FontSize(8.4f).FontColor(p.SubInk);
            // Each oracle day is listed with its date, role and kin label; an empty list prints a
            // fixed "none this month" sentence instead.
            column.Item().PaddingTop(4).Text("オラクル5点の日：" + (m.OracleDays.Count == 0 ? "この月にはありません。" : string.Join("　", m.OracleDays.Select(d => $"{d.Date.Day}日（{d.OracleRole}・{d.Kin.KinLabel}）")))).FontSize(9).LineHeight(1.4f);
            column.Item().PaddingTop(2).Text($"黒キンの日（{m.GapDayCount}日）：{m.GapDatesLabel}").FontSize(9).LineHeight(1.4f);
            column.Item().PaddingTop(8).Text("メモ").SemiBold().FontSize(10).FontColor(p.Navy);
            // Four ruled lines are left for handwritten notes.
            for (int i = 0; i < 4; i++) column.Item().PaddingTop(14).LineHorizontal(0.5f).LineColor(p.Line);
        });
    }

    /// <summary>
    /// Adds the closing review page with twelve writing lines and the disclaimer.
    /// </summary>
    private static void AddMemoPage(IDocumentContainer container, PdfReportContext c, string name, int year)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, $"{year}年のふりかえり", "気づいたこと・整えたこと・次の一年へ");
            for (int i = 0; i < 12; i++) column.Item().PaddingTop(20).LineHorizontal(0.5f).LineColor(p.Line);
            column.Item().PaddingTop(20).Text("免責事項").SemiBold().FontSize(11).FontColor(p.Enji);
            // The profile's own disclaimer text comes first, followed by two fixed notes.
            column.Item().PaddingTop(4).Text($"{c.Profile.Disclaimer}\n・日ごとのキンや波は暦の目安であり、将来の結果を保証するものではありません。\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.4f).LineHeight(1.55f);
        });
    }
}
