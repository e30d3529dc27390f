/*
 * Builds the paid repeat-client diff report: it computes the change data once, then renders four
 * pages from it, writes the PDF to disk, and reports back on the written file. `Export` is the
 * only entry point. A non-premium build exits early without producing any output. Otherwise the
 * request is validated and a rendering context is created. `MayaDiffBuilder` turns the profile and
 * date range into a single `MayaDiffData`, which every page builder reads. The pages are an
 * overview, a year-sign event list, a wave event list and a 14-day table.
 */
using FortuneKit.Pdf;
using MayaPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>リピーター差分レポート（有料PDF）。</summary>
public sealed class MayaDiffPdfExporter : IMayaDiffPdfExporter
{
    public MayaDiffPdfResult Export(MayaDiffPdfRequest request)
    {
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            // On a non-premium build the result has an empty path and zero size, page and event
            // counts, and carries only the premium-only message.
            return new MayaDiffPdfResult("", 0, 0, 0, DateTimeOffset.Now,
                MayaProTools.PremiumOnlyMessage("リピーター差分レポートPDF"));
        }

        // Validation runs before any data is built or any file is touched.
        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);
        var c = ToolsPdfCommon.CreateContext(request.Practitioner, request.IsTrial, request.DesignThemeId);
        var data = MayaDiffBuilder.Build(request.Profile, request.Settings, request.FromDate, request.ToDate);
        var name = request.CustomerName;

        var document = Document.Create(container =>
        {
            AddOverviewPage(container, c, name, data, request.HasPriorReading);
            AddEventsPage(container, c, name, "年回りキンの切替わり", "誕生日で切り替わる年回りキン",
                data.YearEvents, "前回の鑑定日から今日まで、および今後1年のうちに、誕生日を迎える予定はありません。");
            // The subtitle grows only when `OmittedWaveEvents` is above zero. For example, with 3
            // omitted it adds a sentence saying that the 10 events nearest today are listed and
            // the 3 older ones are left out.
            AddEventsPage(container, c, name, "月運の波の切替わり",
                $"13日ごとのウェイブスペルの区切り（今日から{MayaDiffBuilder.UpcomingWaveDays}日先まで）" +
                    (data.OmittedWaveEvents > 0
                        ? $"。前回の鑑定日から今日までは、今日に近い直近{MayaDiffBuilder.MaxSinceLastWaveEvents}件を載せています（古い{data.OmittedWaveEvents}件は省略）"
                        : ""),
                data.WaveEvents, "この期間に、波の切替わりはありません。");
            AddDayPage(container, c, name, data);
        });

        // The file name combines the sanitized customer name, a second-resolution local timestamp
        // and a fixed suffix. The whole name is then passed through `MakeSafeFileName`.
        var filePath = Path.Combine(request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName($"{ToolsPdfCommon.SafeName(name)}_{DateTime.Now:yyyyMMdd_HHmmss}_リピーター差分.pdf"));
        document.GeneratePdf(filePath);
        // File length and page count are read back from the written file, so this has to follow
        // `GeneratePdf`. `EventCount` feeds both the count field and the message.
        return new MayaDiffPdfResult(filePath, new FileInfo(filePath).Length,
            PdfPageCounter.Count(filePath), data.EventCount, DateTimeOffset.Now,
            $"リピーター差分レポートを作成しました。切替わり {data.EventCount} 件（年回りキン {data.YearEvents.Count}・波 {data.WaveEvents.Count}）。");
    }

    /// <summary>
    /// Renders a summary key/value table, then a before/after comparison table of year sign, month
    /// main wave and day sign.
    /// </summary>
    private static void AddOverviewPage(IDocumentContainer container, PdfReportContext c, string name,
        MayaDiffData data, bool hasPrior)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "リピーター差分レポート",
                "前回の鑑定から変わった「暦の流れ」だけをまとめた資料");

            column.Item().PaddingTop(14).Table(table =>
            {
                // Labels sit in a fixed 130-point column, and values take the remaining width.
                table.ColumnsDefinition(cd => { cd.ConstantColumn(130); cd.RelativeColumn(); });
                PdfReportComponents.AddKeyValueRow(table, c, "お名前", name + " 様");
                PdfReportComponents.AddKeyValueRow(table, c, "出生キン",
                    ToolsPdfCommon.Summary(data.BirthCard) + "。出生キンは変わりません。");
                PdfReportComponents.AddKeyValueRow(table, c, "前回の鑑定日",
                    hasPrior ? ToolsPdfCommon.Fmt(data.From) : "指定なし（今日を基準にした初回）");
                PdfReportComponents.AddKeyValueRow(table, c, "今回（基準日）", ToolsPdfCommon.Fmt(data.To));
                PdfReportComponents.AddKeyValueRow(table, c, "採用した閏日方式", data.LeapModeLabel);
                PdfReportComponents.AddKeyValueRow(table, c, "切替わり",
                    $"年回りキン {data.YearEvents.Count} 件／波 {data.WaveEvents.Count} 件");
                PdfReportComponents.AddKeyValueRow(table, c, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
            });

            column.Item().PaddingTop(14).Text("前回と今回の比べ")
                .FontSize(12).SemiBold().FontColor(p.Navy);
            column.Item().PaddingTop(4).Element(e => e.Table(t =>
            {
                t.ColumnsDefinition(cd => { cd.ConstantColumn(84); cd.RelativeColumn(); cd.RelativeColumn(); cd.ConstantColumn(44); });
                // Without a prior reading, the first value column is headed as the base date
                // instead of the previous reading.
                foreach (var h in new[] { "項目", hasPrior ? "前回" : "基準日", "今回", "変化" })
                    t.Cell().Background(p.Navy).Padding(4).Text(h).FontColor(Colors.White).FontSize(9).SemiBold();
                // Each call appends exactly four cells, matching the four defined columns, so rows
                // stay aligned. The change column shows "あり" in `Enji` when changed and "なし" in
                // `SubInk` otherwise.
                void Row(string label, string a, string b, bool changed)
                {
                    t.Cell().Background(p.Washi).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(label).FontSize(9).SemiBold();
                    t.Cell().BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(a).FontSize(8.8f);
                    t.Cell().BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(b).FontSize(8.8f);
                    t.Cell().BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(changed ? "あり" : "なし").FontSize(9).SemiBold()
                        .FontColor(changed ? p.Enji : p.SubInk);
                }

                // Each side packs two lines into one cell using `\n`: age and kin, then seal and
                // tone in parentheses.
                Row("年回りキン", $"{data.FromState.Age}歳　{data.FromState.YearKin.KinLabel}\n（{data.FromState.YearKin.SealName}・{data.FromState.YearKin.ToneLabel}）",
                    $"{data.ToState.Age}歳　{data.ToState.YearKin.KinLabel}\n（{data.ToState.YearKin.SealName}・{data.ToState.YearKin.ToneLabel}）", data.YearChanged);
                Row("月運の主波", $"{data.FromState.MonthMainWaveLabel}\n（{data.FromState.MonthMainRelationLabel}）",
                    $"{data.ToState.MonthMainWaveLabel}\n（{data.ToState.MonthMainRelationLabel}）", data.MonthWaveChanged);
                Row("日運のキン", $"{data.FromState.Day.Kin.KinLabel}（{data.FromState.Day.Kin.SealName}）\n{data.FromState.Day.RelationLabel}",
                    $"{data.ToState.Day.Kin.KinLabel}（{data.ToState.Day.Kin.SealName}）\n{data.ToState.Day.RelationLabel}", data.DayKinChanged);
            }));
        });
    }

    /// <summary>
    /// Each event becomes one row: the formatted date, the category, and the title and detail
    /// joined by a line break. An empty list shows `emptyMessage` in place of rows.
    /// </summary>
    private static void AddEventsPage(IDocumentContainer container, PdfReportContext c, string name,
        string title, string sub, IReadOnlyList<MayaChangeEvent> events, string emptyMessage)
    {
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, title, sub);
            ToolsPdfCommon.DataTable(column, c,
                [("切替わりの日", 100), ("区分", 82), ("内容", 0)],
                events.Select(e => new[] { ToolsPdfCommon.Fmt(e.Date), e.Category, e.Title + "\n" + e.Detail }).ToList(),
                fontSize: 9, emptyText: emptyMessage);
        });
    }

    /// <summary>
    /// Lists each upcoming day's kin, seal and tone, plus its relation to the birth sign, then adds
    /// a legend and usage notes.
    /// </summary>
    private static void AddDayPage(IDocumentContainer container, PdfReportContext c, string name, MayaDiffData data)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "日運のキンの切替わり",
                $"基準日から{MayaDiffBuilder.UpcomingDayCount}日間の、日ごとのキンと出生キンとの関係");
            // Gap days get a ● after the kin label. "（オラクル）" is appended to the relation only for
            // oracle days whose role is not "運命".
            ToolsPdfCommon.DataTable(column, c,
                [("日付", 108), ("キン", 60), ("紋章", 84), ("音", 92), ("出生キンとの関係", 0)],
                data.UpcomingDays.Select(d => new[]
                {
                    d.DateLabel,
                    d.Kin.KinLabel + (d.Kin.IsGap ? "●" : ""),
                    d.Kin.SealName,
                    d.Kin.ToneLabel,
                    d.RelationLabel + (d.IsOracleDay && d.OracleRole != "運命" ? "（オラクル）" : ""),
                }).ToList(),
                fontSize: 9, emptyText: "該当する日はありません。");
            // This legend explains the ● marker added in the kin column above.
            column.Item().PaddingTop(6).Text("●＝黒キンの日。出生キンは変わらないため、日々のキンと関係だけが切り替わります。")
                .FontSize(8.8f).FontColor(p.SubInk);
            column.Item().PaddingTop(16).Text("ご利用にあたって").FontSize(11).SemiBold().FontColor(p.Enji);
            // The practitioner profile's disclaimer is inserted between the fixed calendar note
            // and the no-reproduction line.
            column.Item().PaddingTop(4).Text("この資料は、前回の鑑定からの「暦の流れによる切替わり」だけを抜き出したものです。"
                + "年回りキンは誕生日、波は13日ごとに切り替わります。暦の目安であり、将来の結果を保証するものではありません。\n"
                + c.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                .FontSize(9.4f).LineHeight(1.55f);
        });
    }
}
