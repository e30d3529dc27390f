/*
 * Builds a client's date-selection PDF for a premium build and saves it to the requested folder.
 * Export validates the request, gets the day lists from MayaTakujitsuBuilder, and counts how many
 * distinct dates they cover. It then lays out a cover page, three list pages and a closing page,
 * in that order, inside one QuestPDF document. Once the file is written, it reads the file back
 * for its size and page count and returns them in the result.
 */
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>目的別択日レポートPDF。出生キンから見た「縁のある日」・黒キン・同色同波の日を日付順に列挙する（吉凶評価なし）。</summary>
public sealed class MayaTakujitsuPdfExporter : IMayaTakujitsuPdfExporter
{
    public MayaTakujitsuPdfResult Export(MayaTakujitsuPdfRequest request)
    {
        // On a non-premium build, nothing is validated or written, and the result carries an empty
        // path, zero counts and the premium-only message.
        if (!ToolsPdfCommon.IsPremiumBuild)
        {
            return new MayaTakujitsuPdfResult("", 0, 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("目的別択日レポートPDF"));
        }

        // Validation runs before any data or document is built, so a bad name or folder stops the
        // export before a file is created.
        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);
        var context = ToolsPdfCommon.CreateContext(request.Practitioner, request.IsTrial, request.DesignThemeId);
        var data = MayaTakujitsuBuilder.Build(request.Profile, request.Settings, request.FromDate, request.Days);
        var name = request.CustomerName;
        var leap = RationaleLabels.LeapModeLabel(request.Settings.LeapMode);
        // A date can sit in more than one list, for example a black-kin day that is also an oracle
        // day, so dates are de-duplicated. With 3 related days, 4 black-kin days sharing one date
        // with them, and 2 colour/wave days, the total is 8, not 9.
        var totalDays = data.Related.Concat(data.Gap).Concat(data.SameColorOrWave).Select(d => d.Date).Distinct().Count();

        var document = Document.Create(container =>
        {
            AddCoverPage(container, context, name, data, leap);
            AddListPage(container, context, name, "出生キンと関係のある日", "オラクル5点（運命・ガイド・類似・反対・神秘）のキンに当たる日", data.Related, d => d.OracleRole);
            // On the black-kin page, a day that is also an oracle day shows its oracle role, and
            // any other day shows its short relation.
            AddListPage(container, context, name, "黒キンの日", "その日のキンが黒キン（52個）に当たる日", data.Gap, d => d.IsOracleDay ? d.OracleRole : d.RelationShort);
            // Both flags give "同色・同波", and only the wave flag gives "同波". Every other case shows
            // "同色".
            AddListPage(container, context, name, "同色・同波の日", "その日のキンの色／ウェイブスペルが出生キンと同じ日（オラクル5点の日は除く）", data.SameColorOrWave, d =>
                d.IsSameColor && d.IsSameWave ? "同色・同波" : d.IsSameWave ? "同波" : "同色");
            ToolsPdfCommon.AddClosingPage(container, context, name, "ご利用にあたって",
                "各日のキンは、鑑定書の日運と同じ暦の計算（日本標準／ドリームスペル厳密の閏日方式のうち採用中の方式）で求めています。"
                + "「関係のある日」は出生キンから見たオラクル5点、「同色・同波の日」は出生キンと色またはウェイブスペルが同じ日を抜き出したもので、吉凶を決めるものではありません。"
                + "日取りは、ご自身の都合や周囲の事情と合わせてお決めください。");
        });

        // The timestamp goes to the second and the whole name passes through MakeSafeFileName
        // before it is joined to the folder.
        var outputPath = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName($"{ToolsPdfCommon.SafeName(name)}_{DateTime.Now:yyyyMMdd_HHmmss}_択日レポート.pdf"));
        document.GeneratePdf(outputPath);
        // Size and page count are read from the written file, so this must follow GeneratePdf.
        return new MayaTakujitsuPdfResult(outputPath, new FileInfo(outputPath).Length, PdfPageCounter.Count(outputPath), totalDays, DateTimeOffset.Now,
            $"目的別択日レポートを作成しました。対象 {totalDays} 日（{leap}）。");
    }

    // ---------------------------------------------------------------- Pages

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext c, string name, MayaTakujitsuData data, string leap)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "目的別　択日レポート", "出生キンと関係のある日・黒キンの日・同色同波の日");
            column.Item().PaddingTop(16).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    // The key column is fixed at 130 points, and the value column takes the
                    // remaining width.
                    cd.ConstantColumn(130);
                    cd.RelativeColumn();
                });
                PdfReportComponents.AddKeyValueRow(table, c, "お名前", name + " 様");
                PdfReportComponents.AddKeyValueRow(table, c, "出生キン", ToolsPdfCommon.Summary(data.BirthCard));
                PdfReportComponents.AddKeyValueRow(table, c, "対象期間", $"{ToolsPdfCommon.Fmt(data.From)} 〜 {ToolsPdfCommon.Fmt(data.To)}（{data.Days}日間）");
                PdfReportComponents.AddKeyValueRow(table, c, "採用した閏日方式", leap);
                PdfReportComponents.AddKeyValueRow(table, c, "出生キンと関係のある日", $"{data.Related.Count}日");
                PdfReportComponents.AddKeyValueRow(table, c, "黒キンの日", $"{data.Gap.Count}日");
                PdfReportComponents.AddKeyValueRow(table, c, "同色・同波の日", $"{data.SameColorOrWave.Count}日");
                // This date comes from its own clock read, apart from the timestamp in the file
                // name.
                PdfReportComponents.AddKeyValueRow(table, c, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
            });

            column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
            {
                box.Item().Text("日の仕分け方").FontSize(11).SemiBold().FontColor(p.Navy);
                box.Item().PaddingTop(4).Text(
                        "1. 出生キンと関係のある日：その日のキンが、出生キンのオラクル5点（運命・ガイド・類似・反対・神秘）のいずれかに当たる日です。\n" +
                        "2. 黒キンの日：その日のキンが黒キン（260キンのうち52個）に当たる日です。\n" +
                        "3. 同色・同波の日：その日のキンの太陽の紋章の色、または13日ごとのウェイブスペルが出生キンと同じ日です。")
                    .FontSize(9.8f).LineHeight(1.6f);
            });
        });
    }

    /// <summary>
    /// One page per list, where note supplies the text of the last column for each entry.
    /// </summary>
    private static void AddListPage(IDocumentContainer container, PdfReportContext c, string name, string title, string sub,
        IReadOnlyList<MayaDayEntry> days, Func<MayaDayEntry, string> note)
    {
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, title, $"{sub}（{days.Count}日）");
            // The kin label gets a "●" suffix when that kin IsGap, and an empty list prints the
            // "no matching days" text in place of rows.
            ToolsPdfCommon.DataTable(column, c,
                [("日付", 108f), ("キン", 60f), ("紋章", 84f), ("音", 92f), ("出生キンとの関係", 74f), ("印", 0f)],
                days.Select(d => new[] { d.DateLabel, d.Kin.KinLabel + (d.Kin.IsGap ? "●" : ""), d.Kin.SealName, d.Kin.ToneLabel, d.RelationShort, note(d) }).ToList(),
                8.8f, null, 8f, "該当する日はありません。");
        });
    }
}
