/*
 * Builds the printed fortune reports with QuestPDF from a ReportExportRequest, whose SummaryLines
 * rows (group, label, value, note), ReadingText sections and ChartSvgs figures feed every page.
 * ExportAsync and RenderPagesAsync both validate the request, build a PdfReportContext (which
 * registers the fonts), load the optional layout settings and hand everything to BuildDocument,
 * which picks one builder per report kind. Each builder adds a cover and then pages from helpers
 * that pick summary rows by group and reading sections by heading. It then adds the optional
 * custom chapter and a closing page. The standard and lifetime builders let saved chapter settings
 * reorder chapters or drop them through ApplyChapterLayout.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using MayaPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>
/// マヤ暦 鑑定ツール専用の PDF 出力。表紙やページ部品は共通の <see cref="PdfReportComponents"/> を使用する。
/// </summary>
public sealed class MayaPdfReportExporter : IReadingReportExporter, IReadingReportPreviewer
{
    /// <summary>
    /// File names looked up in resources/fonts under the application base directory and registered
    /// together under FontName each time BuildContext runs, before any text is laid out.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    private const string FontName = "MayaMincho";
    private const bool IsPremiumBuild = true;
    private const string LifetimeDeniedMessage = "一生鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";

    /// <summary>
    /// Profile put into the context whenever the request has none, so the brand in every page
    /// header and the disclaimer on the closing page always have text.
    /// </summary>
    private static readonly PractitionerProfile FallbackProfile = new(
        "マヤ暦プロ鑑定ソフト", "", "", "#7A3B2E", "暦",
        "本書はマヤ暦（ツォルキン）に基づく鑑定資料です。結果を保証するものではなく、医療・法律・投資等の専門的判断の代わりとして利用しないでください。");

    /// <summary>
    /// Label and width pairs for the 52-year table; a width of 0 becomes a relative column that
    /// takes the remaining width. The order must match LifeCyclePages, which puts the row label
    /// first and then the pipe-separated value parts in order, the colour part skipped.
    /// </summary>
    private static readonly (string Label, float Width)[] LifeColumns =
    [
        ("年齢", 32), ("西暦", 34), ("キン", 48), ("紋章", 76), ("音", 90), ("城", 44), ("関係", 70), ("見出し", 0)
    ];
    /// <summary>
    /// Nine columns that pair one to one with the nine cells from LifetimeFullCells; only the last
    /// heading column stretches.
    /// </summary>
    private static readonly (string Label, float Width)[] LifetimeColumns =
    [
        ("年齢", 30), ("西暦", 34), ("キン", 44), ("紋章", 70), ("音", 72), ("城", 36), ("関係", 52), ("段階", 24), ("見出し", 0)
    ];
    /// <summary>
    /// The same layout as LifetimeColumns without the castle column, pairing with the eight cells
    /// of LifetimeBlockCells.
    /// </summary>
    private static readonly (string Label, float Width)[] LifetimeBlockColumns =
    [
        ("年齢", 30), ("西暦", 34), ("キン", 44), ("紋章", 70), ("音", 72), ("関係", 52), ("段階", 24), ("見出し", 0)
    ];
    /// <summary>
    /// Optional; when null, LoadLayoutSettings returns null and every report keeps its default
    /// chapter order with no custom chapter.
    /// </summary>
    private readonly IReportLayoutStore? _layoutStore;

    public MayaPdfReportExporter(IReportLayoutStore? layoutStore = null)
    {
        _layoutStore = layoutStore;
    }

    /// <summary>
    /// Does all its work synchronously and returns a completed task; cancellation is checked once
    /// before any work, not while the document is being generated.
    /// </summary>
    public Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        Validate(request);
        cancellationToken.ThrowIfCancellationRequested();
        Directory.CreateDirectory(request.OutputDirectory);
        // A lifetime report is a LifeCycle request with one specific theme, so it has to be tested
        // before LabelOf, which would otherwise label it as the 52-year report.
        var (label, key) = IsLifetime(request) ? ("一生鑑定書", "一生") : LabelOf(request.Kind);
        // The name joins the cleaned customer name, the kind key and the local time to the second,
        // and then goes through MakeSafeFileName.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{SafeName(request.CustomerName)}_マヤ暦鑑定_{key}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        // GeneratePdf writes the complete file here, so the size read on the next line is that of
        // the file just written.
        BuildDocument(request, BuildContext(request), LoadLayoutSettings()).GeneratePdf(path);
        var file = new FileInfo(path);
        return Task.FromResult(new ReportExportResultDto(path, file.Length, DateTimeOffset.Now, $"{label}（PDF）を作成しました。"));
    }

    /// <summary>
    /// Produces one PNG byte array per page at 150 DPI for preview; no output directory is required
    /// and no file is written.
    /// </summary>
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        Validate(request, needDir: false);
        cancellationToken.ThrowIfCancellationRequested();
        var settings = new ImageGenerationSettings { RasterDpi = 150, ImageFormat = ImageFormat.Png, ImageCompressionQuality = ImageCompressionQuality.High };
        return Task.FromResult<IReadOnlyList<byte[]>>(BuildDocument(request, BuildContext(request), LoadLayoutSettings()).GenerateImages(settings).ToList());
    }

    /// <summary>
    /// Checks only the customer name and, for file export, the output directory; whitespace-only
    /// values count as missing. Other fields may be empty, and the page helpers then show a "no
    /// data" line or add no page.
    /// </summary>
    private static void Validate(ReportExportRequest r, bool needDir = true)
    {
        if (string.IsNullOrWhiteSpace(r.CustomerName)) throw new ArgumentException("Customer name is required.", nameof(r));
        if (needDir && string.IsNullOrWhiteSpace(r.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(r));
    }

    private static PdfReportContext BuildContext(ReportExportRequest r)
    {
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // The trial flag and the two sample strings go into the context together, next to the
        // design theme resolved from the request's theme id.
        return new PdfReportContext(r.Profile ?? FallbackProfile, r.IsTrial, FontName,
            MayaPremiumDesignThemes.Resolve(r.DesignThemeId), "体験版　SAMPLE", "【体験版・SAMPLE】 ");
    }

    /// <summary>
    /// Returns the label used in the result message and the short key used in the file name;
    /// Standard and any kind not listed fall to the last arm.
    /// </summary>
    private static (string Label, string Key) LabelOf(ReportExportKind k) => k switch
    {
        ReportExportKind.Summary => ("要約鑑定書", "要約"),
        ReportExportKind.LifeCycle => ("52年運命周期鑑定書", "52年周期"),
        ReportExportKind.Compatibility => ("相性鑑定書", "相性"),
        _ => ("標準鑑定書", "標準")
    };

    /// <summary>
    /// Removes full-width and ASCII spaces and every 様, and turns both kinds of ampersand into
    /// underscores. For example, "山田 花子 様" becomes "山田花子".
    /// </summary>
    private static string SafeName(string s) => s.Replace("　", "").Replace(" ", "").Replace("様", "").Replace("＆", "_").Replace("&", "_");

    /// <summary>
    /// An exact ordinal match on the theme text: any other theme, including one with extra
    /// whitespace, gives the ordinary 52-year report.
    /// </summary>
    private static bool IsLifetime(ReportExportRequest r) =>
        r.Kind == ReportExportKind.LifeCycle && string.Equals(r.Theme, "マヤ暦一生鑑定", StringComparison.Ordinal);

    private ReportLayoutSettings? LoadLayoutSettings() => _layoutStore?.Load();


    /// <summary>
    /// Only the standard and lifetime builders receive the layout settings, so chapter ordering and
    /// the custom chapter apply to those two alone; summary, 52-year and compatibility reports keep
    /// a fixed page order.
    /// </summary>
    private static Document BuildDocument(ReportExportRequest r, PdfReportContext c, ReportLayoutSettings? layout) => r.Kind switch
    {
        ReportExportKind.Summary => BuildSummary(r, c),
        ReportExportKind.LifeCycle => IsLifetime(r) ? BuildLifetime(r, c, layout) : BuildLifeCycle(r, c),
        ReportExportKind.Compatibility => BuildCompatibility(r, c),
        _ => BuildStandard(r, c, layout)
    };

    /// <summary>
    /// Pairs the key that saved chapter settings refer to with a callback that adds that chapter's
    /// pages to the document when it is called.
    /// </summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);

    /// <summary>
    /// Puts the chapters named in the settings first, in settings order, skipping disabled entries
    /// and repeated keys, then appends every chapter the settings never mention in its default
    /// order. Example: with defaults A, B, C and settings C on, A off, C on, the result is C, B; A
    /// is dropped and the second C is ignored.
    /// </summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(
        List<ChapterDescriptor> all,
        IReadOnlyList<ReportChapterSetting>? settings)
    {
        // Null or empty settings return the default list object itself, unchanged.
        if (settings == null || settings.Count == 0)
        {
            return all;
        }

        // ToDictionary throws on a duplicate key, so the keys within each descriptor list must be
        // unique.
        var byKey = all.ToDictionary(d => d.Key);
        var seen = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();
        foreach (var s in settings)
        {
            // Add runs before the Enabled test, which is what marks a disabled key as seen so the
            // second loop does not append it again; unknown keys are marked too but match nothing.
            if (!seen.Add(s.Key) || !s.Enabled)
            {
                continue;
            }

            if (byKey.TryGetValue(s.Key, out var d))
            {
                ordered.Add(d);
            }
        }

        // Chapters absent from the settings keep their default relative order at the end.
        foreach (var d in all)
        {
            if (seen.Add(d.Key))
            {
                ordered.Add(d);
            }
        }

        return ordered;
    }

    /// <summary>設定画面の自由文言を専用章として末尾に付ける。</summary>
    private static void AppendCustomChapterIfPresent(IDocumentContainer doc, PdfReportContext c, string name, ReportLayoutSettings? layout)
    {
        if (layout is null)
        {
            return;
        }

        var title = (layout.CustomChapterTitle ?? "").Trim();
        var body = (layout.CustomChapterBody ?? "").Trim();
        // The title and the body must both be non-blank after trimming; either one on its own adds
        // no page.
        if (title.Length == 0 || body.Length == 0)
        {
            return;
        }

        CustomChapterPage(doc, c, name, title, body);
    }

    private static void CustomChapterPage(IDocumentContainer doc, PdfReportContext c, string name, string title, string body)
    {
        // CRLF is turned into LF, then each trimmed non-empty line becomes its own paragraph, so
        // "a\r\n\r\nb" yields two paragraphs.
        var paragraphs = body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (paragraphs.Length == 0)
        {
            paragraphs = [body];
        }

        // The chapter is a single page descriptor; QuestPDF flows longer text onto further pages,
        // each with the same header and footer.
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, "鑑定士からのメッセージ");
                foreach (var p in paragraphs)
                {
                    col.Item().PaddingTop(14).Text(p).FontSize(11).LineHeight(1.78f).FontColor(c.Palette.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>標準版：設定の章順に並べ、自由章と締めページを末尾に付ける。</summary>
    private static Document BuildStandard(ReportExportRequest r, PdfReportContext c, ReportLayoutSettings? layout)
    {
        var name = r.CustomerName;
        var t = r.ReadingText;
        // When the layout is null or StandardChapters is empty, the chapters keep the order in
        // which BuildStandardChapterDescriptors lists them.
        var ordered = ApplyChapterLayout(BuildStandardChapterDescriptors(r, c), layout?.StandardChapters);
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "標準版　総合鑑定");
            // Chapters render in list order; a chapter can add nothing when its rows or reading
            // sections are missing, or when the premium-only helpers return early.
            foreach (var ch in ordered) ch.Render(doc);
            AppendCustomChapterIfPresent(doc, c, name, layout);
            // The closing page always comes last, after the custom chapter.
            Closing(doc, c, name, t, "総合所見");
        });
    }

    /// <summary>
    /// Keys are what saved chapter settings match on, so renaming one makes existing settings
    /// ignore it and it falls back to the end. Narrative chapters select sections by heading
    /// prefix; for example, "テーマ別：" matches every section whose heading begins with it.
    /// </summary>
    private static List<ChapterDescriptor> BuildStandardChapterDescriptors(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var t = r.ReadingText;
        return
        [
            new ChapterDescriptor("overview-table", d => TablePage(d, c, name, "出生キンの概要", "紋章・音・色・波・城・黒キンと採用した閏日方式", r, "概要")),
            new ChapterDescriptor("overview-reading", d => Narrative(d, c, name, t, "概要の読み", "紋章と音が示す基本の性質", "概要の読み")),
            new ChapterDescriptor("tzolkin-board", d => FigurePage(d, r, c, name, MayaPdfContract.ChartTzolkin, "ツォルキン盤", "260日の暦の中での位置", 420)),
            new ChapterDescriptor("oracle", d => OraclePage(d, r, c, name, "オラクル5点", "運命・ガイド・類似・反対・神秘の5つのキン", withReading: true)),
            new ChapterDescriptor("oracle-reading", d => { Narrative(d, c, name, t, "オラクルの読み", "5つのキンの関係から見る力の使い方", "オラクルの読み"); Narrative(d, c, name, t, "オラクルの深読み", "ガイド・類似・反対・神秘の紋章の読み方", "オラクルの深読み："); }),
            new ChapterDescriptor("themes", d => { Narrative(d, c, name, t, "テーマ別の鑑定", "総合・恋愛・結婚・仕事・対人・金運・健康", "テーマ別："); Narrative(d, c, name, t, "紋章の深読み", "出生キンの紋章を、分野ごとに掘り下げる", "紋章の深読み："); Narrative(d, c, name, t, "出生キンの深読み", "ウェイブスペル・城・音の段階・黒キンを掘り下げる", "出生キンの深読み："); }),
            new ChapterDescriptor("year-table", d => TablePage(d, c, name, "年運", "誕生日から次の誕生日までの1年", r, "年運")),
            new ChapterDescriptor("year-reading", d => { Narrative(d, c, name, t, "年運の読み", "年回りのキンと音の流れ", "年運"); Narrative(d, c, name, t, "年回りの深読み", "年回りの音と人生段階を掘り下げる", "年回りの深読み："); }),
            new ChapterDescriptor("month-table", d => TablePage(d, c, name, "月運", "基準日からの月ごとの波", r, "月運")),
            new ChapterDescriptor("month-reading", d => { Narrative(d, c, name, t, "月運の読み", "月ごとの波の見方", "月運"); Narrative(d, c, name, t, "月の波の深読み", "基準月の主波を掘り下げる", "月の波の深読み："); }),
            new ChapterDescriptor("day-table", d => TablePage(d, c, name, "日運", "基準日の月の日めくり", r, "日運")),
            new ChapterDescriptor("day-reading", d => { Narrative(d, c, name, t, "日運の読み", "基準日の過ごし方", "日運", "古典マヤ暦の日付"); Narrative(d, c, name, t, "日のキンの深読み", "波内位置・関係種別・黒キンを掘り下げる", "日のキンの深読み："); }),
            new ChapterDescriptor("life-spiral", d => LifeSpiralPages(d, r, c, name)),
            new ChapterDescriptor("complete-guide", d => CompleteGuidePages(d, r, c, name)),
            new ChapterDescriptor("domain-reading", d => DomainReadingPages(d, r, c, name)),
        ];
    }

    /// <summary>要約版は画面の要約リストから、概要・図・オラクル図・5つのキンを事実情報として出力する。</summary>
    private static Document BuildSummary(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var t = r.ReadingText;
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "要約版　鑑定書");
            // The summary report puts the overview table and a smaller board, 300 points wide, on
            // one page instead of separate chapters.
            OverviewAndBoard(doc, r, c, name);
            // withReading false leaves out the note under each oracle row.
            OraclePage(doc, r, c, name, "オラクル5点の要点", "5つのキン一覧", withReading: false);
            // Only sections whose heading starts with "テーマ別：総合" are printed.
            Narrative(doc, c, name, t, "総合の要点", "いま大切にしたい視点", "テーマ別：総合");
            Closing(doc, c, name, t, "総合所見");
        });
    }

    /// <summary>52年運命周期版。周期表・周期グラフと、52年周期の読みで構成する。</summary>
    private static Document BuildLifeCycle(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var t = r.ReadingText;
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "52年運命周期版");
            LifeCyclePages(doc, r, c, name);
            // Sections whose heading starts with either prefix are collected onto one page in
            // reading-text order.
            Narrative(doc, c, name, t, "52年周期の読み", "13年ごとの節目と年運", "52年運命周期", "年運");
            Closing(doc, c, name, t, "総合所見");
        });
    }

    /// <summary>一生鑑定書。0〜104歳の全年回りと領域リーディングを網羅する。</summary>
    private static Document BuildLifetime(ReportExportRequest r, PdfReportContext c, ReportLayoutSettings? layout)
    {
        var name = r.CustomerName;
        var t = r.ReadingText;
        // The same ordering rules as the standard report, but driven by the LifetimeChapters list.
        var ordered = ApplyChapterLayout(BuildLifetimeChapterDescriptors(r, c), layout?.LifetimeChapters);
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "一生鑑定書　0〜104歳の年回り全展開");
            foreach (var ch in ordered) ch.Render(doc);
            AppendCustomChapterIfPresent(doc, c, name, layout);
            Closing(doc, c, name, t, "一生鑑定書の結び");
        });
    }

    /// <summary>
    /// The lifetime oracle chapter passes appendReadingHeading, so the oracle reading is printed on
    /// the oracle page itself and not as a separate narrative page.
    /// </summary>
    private static List<ChapterDescriptor> BuildLifetimeChapterDescriptors(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var t = r.ReadingText;
        return
        [
            new ChapterDescriptor("birth-overview", d =>
            {
                TablePage(d, c, name, "出生キン総論", "紋章・音・色・波・城・黒キンと採用した閏日方式", r, "概要");
                Narrative(d, c, name, t, "出生キンの読み", "紋章と音が示す基本の性質", "概要の読み");
                Narrative(d, c, name, t, "紋章の深読み", "出生キンの紋章を、分野ごとに掘り下げる", "紋章の深読み：");
                Narrative(d, c, name, t, "出生キンの深読み", "ウェイブスペル・城・音の段階・黒キンを掘り下げる", "出生キンの深読み：");
            }),
            new ChapterDescriptor("tzolkin-board", d => FigurePage(d, r, c, name, MayaPdfContract.ChartTzolkin, "ツォルキン盤", "260日の暦の中での位置", 420)),
            new ChapterDescriptor("oracle", d => OraclePage(d, r, c, name, "オラクル5点", "運命・ガイド・類似・反対・神秘の5つのキン", withReading: true, appendReadingHeading: "オラクルの読み")),
            new ChapterDescriptor("life-table", d => LifetimeTablePages(d, r, c, name)),
            new ChapterDescriptor("life-spiral", d => LifeSpiralPages(d, r, c, name)),
            new ChapterDescriptor("age-blocks", d => { LifetimeBlockPages(d, r, c, name); Narrative(d, c, name, t, "年齢期の深読み", "各年齢期の年回り音を、人生段階とあわせて掘り下げる", "年齢期の深読み："); }),
            new ChapterDescriptor("relations", d => { LifetimeRelationPage(d, r, c, name); Narrative(d, c, name, t, "関係キンの深読み", "ガイド・類似・反対・神秘の紋章の読み方", "関係キンの深読み："); }),
            new ChapterDescriptor("complete-guide", d => CompleteGuidePages(d, r, c, name)),
            new ChapterDescriptor("domain-reading", d => DomainReadingPages(d, r, c, name)),
            new ChapterDescriptor("current-year", d => { TablePage(d, c, name, "いまの年運", "誕生日から次の誕生日までの1年", r, "年運"); Narrative(d, c, name, t, "いまの年運の読み", "年回りのキンと音の流れ", "年運"); Narrative(d, c, name, t, "年回りの深読み", "いまの年の音と人生段階を掘り下げる", "年回りの深読み："); }),
        ];
    }

    /// <summary>
    /// One age row: Fields always holds nine strings padded with blanks; Current and Gap come from
    /// letters in the row note.
    /// </summary>
    private sealed record LifetimeLine(int Age, string[] Fields, bool Current, bool Gap);

    /// <summary>一生年回り（0〜104歳）を「|」区切りの要約行から読み出す。年齢を読めない行は捨てる。</summary>
    private static List<LifetimeLine> LifetimeLines(ReportExportRequest r)
    {
        var lines = new List<LifetimeLine>();
        foreach (var row in Rows(r, "一生年回り"))
        {
            // Labels look like "37歳"; trailing 歳 characters are trimmed before parsing, and a
            // label that still is not an integer drops the whole row.
            if (!int.TryParse(row.Label.TrimEnd('歳'), out var age)) continue;
            var parts = row.Value.Split('|');
            var fields = new string[MayaPdfContract.LifetimeFieldCount];
            // Parts beyond nine are ignored and missing ones become empty, so the cell builders
            // can read up to Fields[8] without a range error.
            for (int i = 0; i < fields.Length; i++) fields[i] = i < parts.Length ? parts[i] : "";
            // A C anywhere in the note marks the row at the reference date's age (shaded), and a G
            // marks a black kin (●); both may be present at once.
            lines.Add(new LifetimeLine(age, fields, row.Note.Contains('C'), row.Note.Contains('G')));
        }
        return lines;
    }

    /// <summary>
    /// A shared renderer for the lifetime tables: columns gives widths and headers, cells maps each
    /// line to one string per column, and kinColumn is the column that receives the black-kin mark.
    /// </summary>
    private static void LifetimeTable(
        ColumnDescriptor col, PdfReportContext c, IReadOnlyList<LifetimeLine> lines,
        (string Label, float Width)[] columns, Func<LifetimeLine, string[]> cells, int kinColumn)
    {
        var p = c.Palette;
        col.Item().PaddingTop(6).Table(t =>
        {
            t.ColumnsDefinition(cd =>
            {
                foreach (var (_, w) in columns)
                {
                    if (w > 0) cd.ConstantColumn(w);
                    else cd.RelativeColumn();
                }
            });
            t.Header(h =>
            {
                foreach (var (label, _) in columns)
                {
                    h.Cell().Background(p.Navy).Padding(3).AlignMiddle().Text(label)
                        .FontSize(8).SemiBold().FontColor("#FFFFFF");
                }
            });
            // With no lines, a single spanning "no data" row sits under the header; the return
            // only leaves the table callback.
            if (lines.Count == 0)
            {
                t.Cell().ColumnSpan((uint)columns.Length).Padding(6).Text("該当データなし").FontSize(9);
                return;
            }
            foreach (var line in lines)
            {
                var rowCells = cells(line);
                var bg = line.Current ? p.Washi : "#FFFFFF";
                for (int i = 0; i < columns.Length; i++)
                {
                    // A short cell array is padded with blanks so every row fills all columns and
                    // the table stays aligned.
                    var raw = i < rowCells.Length ? rowCells[i] : "";
                    // Only this exact text is swapped for a dash; other relation values print as
                    // given.
                    if (raw == "特別な関係なし") raw = "—";
                    // Index 2 is the kin column in both lifetime layouts (age, year, kin), so ●
                    // follows the kin value on G rows.
                    var cell = raw + (i == kinColumn && line.Gap ? "●" : "");
                    // ShowEntire keeps each cell from being split across a page break.
                    var run = t.Cell().ShowEntire().Background(bg).BorderBottom(0.6f).BorderColor(p.Line)
                        .Padding(3).AlignMiddle().Text(cell).FontSize(8);
                    if (line.Current) run.SemiBold();
                }
            }
        });
    }

    /// <summary>
    /// The age text, then Fields 0–4 and 6–8; Fields[5] is never printed. That makes nine cells for
    /// nine LifetimeColumns.
    /// </summary>
    private static string[] LifetimeFullCells(LifetimeLine l) =>
    [$"{l.Age}歳", l.Fields[0], l.Fields[1], l.Fields[2], l.Fields[3], l.Fields[4], l.Fields[6], l.Fields[7], l.Fields[8]];

    /// <summary>
    /// Also skips Fields[4], the castle, giving eight cells for the eight LifetimeBlockColumns.
    /// </summary>
    private static string[] LifetimeBlockCells(LifetimeLine l) =>
    [$"{l.Age}歳", l.Fields[0], l.Fields[1], l.Fields[2], l.Fields[3], l.Fields[6], l.Fields[7], l.Fields[8]];

    /// <summary>一生年回りキン表。1周目と2周目は改ページで分ける。</summary>
    private static void LifetimeTablePages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var lines = LifetimeLines(r);
        var sections = PdfReportComponents.SplitReadingText(r.ReadingText);
        // The introduction comes from the reading section titled exactly "一生年回りの前置き"; when it is
        // missing, no paragraph is added.
        var intro = sections.TryGetValue("一生年回りの前置き", out var introText) ? introText : "";
        var p = c.Palette;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "年回りキン表（0〜104歳）",
                    "生まれた日のキンから、52年を2周する各年の年回りのキン");
                if (!string.IsNullOrWhiteSpace(intro))
                {
                    col.Item().PaddingTop(10).Text(intro.Trim()).FontSize(10.5f).LineHeight(1.7f).FontColor(p.Ink);
                }

                col.Item().PaddingTop(4).Text("2周目（52〜104歳）も、1周目と同じ式（毎年+105）の延長で求めています。")
                    .FontSize(9).FontColor(p.SubInk);
                // Reuses chart slot 2, the same graph the 52-year report prints.
                FigureBlock(col, r, c, MayaPdfContract.ChartLifeCycle, "52年周期グラフ（1周目）", 440);
                col.Item().PaddingTop(12).Text("1周目　0〜51歳").FontSize(11).SemiBold().FontColor(p.Navy);
                // Ages below 52 go to the first table and 52 or more, including 104, go to the
                // second.
                LifetimeTable(col, c, lines.Where(l => l.Age < 52).ToList(), LifetimeColumns, LifetimeFullCells, 2);
                // The page break makes the second lap start at the top of a fresh page.
                col.Item().PageBreak();
                col.Item().Text("2周目　52〜104歳").FontSize(11).SemiBold().FontColor(p.Navy);
                LifetimeTable(col, c, lines.Where(l => l.Age >= 52).ToList(), LifetimeColumns, LifetimeFullCells, 2);
                col.Item().PaddingTop(6).Text("●は黒キン、背景色の行は基準日時点の年齢です。52歳・104歳は次の周の始まりの年にあたります。")
                    .FontSize(8.5f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>一生の年齢期。期ごとに1ページを使い、表は城の列を省く。</summary>
    private static void LifetimeBlockPages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var lines = LifetimeLines(r);
        var sections = PdfReportComponents.SplitReadingText(r.ReadingText);
        var p = c.Palette;
        foreach (var block in Rows(r, "一生年齢期"))
        {
            // The note holds an inclusive range such as "13-25"; a note without exactly one hyphen
            // or with a non-numeric end skips that block, and it gets no page.
            var seg = block.Note.Split('-');
            if (seg.Length != 2 || !int.TryParse(seg[0], out var from) || !int.TryParse(seg[1], out var to)) continue;
            // The block text is the reading section titled "年齢期：" plus the block label; when it is
            // missing, the page carries only the heading and the table.
            var text = sections.TryGetValue("年齢期：" + block.Label, out var t) ? t : "";
            // Both ends are inclusive, so ranges that overlap repeat the shared ages on both
            // pages.
            var part = lines.Where(l => l.Age >= from && l.Age <= to).ToList();
            // C# foreach variables are fresh on every iteration, so each page lambda keeps its own
            // block, text and rows.
            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, block.Label, block.Value + "　●は黒キン・色付きの行は基準日の年齢");
                    foreach (var para in text.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        col.Item().PaddingTop(6).Text(para).FontSize(10.2f).LineHeight(1.65f).FontColor(p.Ink);
                    }

                    LifetimeTable(col, c, part, LifetimeBlockColumns, LifetimeBlockCells, 2);
                });
                PdfReportComponents.AddFooter(page, c);
            });
        }
    }

    /// <summary>一生の関係キンと、それが年回りに巡る年齢（0〜104歳）。</summary>
    private static void LifetimeRelationPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var oracle = Rows(r, "オラクル");
        var relations = Rows(r, "一生関係キン");
        var p = c.Palette;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "関係キンとの付き合い方", "ガイド・類似・反対・神秘のキンと、年回りに巡る年齢");
                col.Item().PaddingTop(10).Text("あなたの関係キン").FontSize(11).SemiBold().FontColor(p.Navy);
                // Each oracle row is listed as label and value, without its note.
                foreach (var row in oracle)
                    col.Item().PaddingTop(4).Text($"{row.Label}　{row.Value}").FontSize(10).FontColor(p.Ink);
                col.Item().PaddingTop(14).Text("出生キンとの関係ごとの、年回りキンが巡る年齢（0〜104歳）")
                    .FontSize(11).SemiBold().FontColor(p.Navy);
                foreach (var row in relations)
                {
                    // ShowEntire keeps each relation's label, ages and note together on one page.
                    col.Item().PaddingTop(10).ShowEntire().Column(inner =>
                    {
                        inner.Item().Text(row.Label).FontSize(11).SemiBold().FontColor(p.Enji);
                        // An empty value means this relation kin never comes round between ages 0
                        // and 104, and a fixed sentence is printed instead of ages.
                        inner.Item().PaddingTop(2).Text(string.IsNullOrEmpty(row.Value) ? "この2周には巡りません。" : "巡る年齢：" + row.Value)
                            .FontSize(10).SemiBold().FontColor(p.Navy);
                        if (!string.IsNullOrWhiteSpace(row.Note)) inner.Item().PaddingTop(2).Text(row.Note).FontSize(10).LineHeight(1.6f).FontColor(p.Ink);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>人生スパイラル図と、その注記・関係キンが巡る年齢。</summary>
    private static void LifeSpiralPages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        // The premium flag comes from ToolsPdfCommon; when it is false, no report contains a
        // spiral page.
        if (!ToolsPdfCommon.IsPremiumBuild) return;
        // The SVG markup is carried in the note of the first "スパイラル図" row whose note is not blank;
        // without such a row the whole chapter, notes and relations included, is skipped.
        var svgRow = Rows(r, "スパイラル図").FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Note));
        if (svgRow is null) return;
        var notes = Rows(r, "スパイラル注記");
        var rels = Rows(r, "スパイラル関係");
        var p = c.Palette;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "人生スパイラル", "52年を円環に、2周（0〜104歳）を同心円で描いた年回りキン");
                col.Item().PaddingTop(10).ShowEntire().Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).AlignCenter().Width(400)
                    .Svg(svgRow.Note);
                foreach (var row in notes)
                {
                    col.Item().PaddingTop(9).ShowEntire().Column(inner =>
                    {
                        // The value is appended to the label only when it is not blank.
                        inner.Item().Text(string.IsNullOrWhiteSpace(row.Value) ? row.Label : row.Label + "　" + row.Value)
                            .FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        if (!string.IsNullOrWhiteSpace(row.Note))
                        {
                            inner.Item().PaddingTop(2).Text(row.Note).FontSize(9.8f).LineHeight(1.6f).FontColor(p.Ink);
                        }
                    });
                }

                // The relation-age table appears only when at least one "スパイラル関係" row exists.
                if (rels.Count > 0)
                {
                    col.Item().PaddingTop(14).Text("関係キンが巡る年齢（0〜104歳）").FontSize(11).SemiBold().FontColor(p.Enji);
                    col.Item().PaddingTop(4).Element(e => FactTable(e, c, rels));
                }
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>20紋章・13音の完全ガイド。</summary>
    private static void CompleteGuidePages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        // The same premium gate as the spiral chapter.
        if (!ToolsPdfCommon.IsPremiumBuild) return;
        var sealIndex = Rows(r, "紋章ガイド一覧");
        var toneIndex = Rows(r, "音ガイド一覧");
        // The chapter runs when either index has rows; if only the tone index does, the seal page
        // still appears with a "no data" table.
        if (sealIndex.Count == 0 && toneIndex.Count == 0) return;
        var detail = Rows(r, "紋章ガイド詳細");
        var phase = Rows(r, "紋章ガイド段階");
        var toneDetail = Rows(r, "音ガイド詳細");
        var p = c.Palette;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "20紋章の完全ガイド", "太陽の紋章20種の読みとキーワード。あなたのオラクル5点の紋章に印を付けています");
                col.Item().PaddingTop(10).Element(e => FactTable(e, c, sealIndex));
            });
            PdfReportComponents.AddFooter(page, c);
        });
        // The phase rows print only inside this detail page, so they are dropped whenever there
        // are no detail rows.
        if (detail.Count > 0)
        {
            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, "あなたのオラクル5点の紋章", "運命・ガイド・類似・反対・神秘の紋章の性質と、強み・気をつけたい点");
                    foreach (var row in detail)
                    {
                        col.Item().PaddingTop(10).ShowEntire().Column(inner =>
                        {
                            inner.Item().Text(row.Label + "　" + row.Value).FontSize(11).SemiBold().FontColor(p.Enji);
                            inner.Item().PaddingTop(2).Text(row.Note).FontSize(10).LineHeight(1.6f).FontColor(p.Ink);
                        });
                    }

                    for (int i = 0; i < phase.Count; i++)
                    {
                        var row = phase[i];
                        var first = i == 0;
                        col.Item().PaddingTop(first ? 16 : 8).ShowEntire().Column(inner =>
                        {
                            // The section heading is placed inside the first phase row's
                            // ShowEntire column, so it cannot sit alone at the bottom of a page.
                            if (first) inner.Item().PaddingBottom(8).Element(e => PdfReportComponents.SectionHeading(e, c, "関係4点の紋章が、音の段階で見せる顔"));
                            inner.Item().Text(row.Label + "　" + row.Value).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                            inner.Item().PaddingTop(2).Text(row.Note).FontSize(10).LineHeight(1.65f).FontColor(p.Ink);
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, c);
            });
        }

        // Tone details print only on this page, so they are dropped when the tone index is empty.
        if (toneIndex.Count > 0)
        {
            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, "13音の完全ガイド", "銀河の音13種。出生音と、いまの年回り音に印を付けています");
                    col.Item().PaddingTop(10).Element(e => FactTable(e, c, toneIndex));
                    foreach (var row in toneDetail)
                    {
                        col.Item().PaddingTop(10).ShowEntire().Column(inner =>
                        {
                            inner.Item().Text(row.Label + "　" + row.Value).FontSize(11).SemiBold().FontColor(p.Enji);
                            inner.Item().PaddingTop(2).Text(row.Note).FontSize(10).LineHeight(1.6f).FontColor(p.Ink);
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, c);
            });
        }
    }

    /// <summary>領域読み（総合・恋愛・仕事・金運・健康）を、領域ごとの見出しを付けて1ページにまとめる。</summary>
    private static void DomainReadingPages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        // The same premium gate as the other guide chapters.
        if (!ToolsPdfCommon.IsPremiumBuild) return;
        var intros = Rows(r, "領域導入");
        var readings = Rows(r, "領域読み");
        if (intros.Count == 0 && readings.Count == 0) return;
        var p = c.Palette;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "領域リーディング", "オラクル5点の紋章を、総合・恋愛・仕事・金運・健康の領域で読む");
                // The intro rows set the order and grouping: readings join an intro by an
                // identical Label, and readings whose label has no intro row are never printed.
                foreach (var intro in intros)
                {
                    var paras = readings.Where(x => x.Label == intro.Label).ToList();
                    for (int i = 0; i < paras.Count; i++)
                    {
                        var row = paras[i];
                        var first = i == 0;
                        col.Item().PaddingTop(first ? 16 : 8).ShowEntire().Column(inner =>
                        {
                            // The domain heading and the intro note come with the first reading,
                            // so an intro with no readings prints nothing, not even its heading.
                            if (first)
                            {
                                inner.Item().Element(e => PdfReportComponents.SectionHeading(e, c, intro.Label));
                                inner.Item().PaddingTop(4).Text(intro.Note).FontSize(9.6f).LineHeight(1.55f).FontColor(p.SubInk);
                            }

                            inner.Item().PaddingTop(first ? 8 : 0).Text(row.Value).FontSize(10.5f).SemiBold().FontColor(p.Enji);
                            inner.Item().PaddingTop(2).Text(row.Note).FontSize(10).LineHeight(1.65f).FontColor(p.Ink);
                        });
                    }
                }
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>相性版：お二人のキン・相性図・関係種別・スコア・読みの順。</summary>
    private static Document BuildCompatibility(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var t = r.ReadingText;
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "相性鑑定書");
            TablePage(doc, c, name, "お二人のキン", "出生キンと採用した流派", r, "相性");
            // Chart slot 3 holds the compatibility figure.
            FigurePage(doc, r, c, name, MayaPdfContract.ChartCompatibility, "相性図", "お二人のキンの位置関係", 420);
            TablePage(doc, c, name, "関係種別", "キン・色・音の関係", r, "相性関係");
            TablePage(doc, c, name, "5つのスコア", "総合・恋愛・仕事・友情・家族（独自指標・100点満点）", r, "相性スコア");
            Narrative(doc, c, name, t, "相性の読み", "断定を避けた、関係性の傾向", "相性の傾向");
            Narrative(doc, c, name, t, "相性の深読み", "お二人の位置関係を、紋章ごとに掘り下げる", "相性の深読み：");
            Closing(doc, c, name, t, "相性の総合所見");
        });
    }

    /// <summary>
    /// Every report shares the same cover text and differs only in sub, the line that names the
    /// report type.
    /// </summary>
    private static void Cover(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string sub)
    {
        PdfReportComponents.AddClassicCoverPage(doc, c, r.CustomerName, r.Theme, r.RuleSetName,
            new PdfReportComponents.ClassicCoverContent(
                "マ　ヤ　暦　鑑　定　書",
                "―　260日の暦が映す、あなたの紋章と音　―",
                "暦",
                sub,
                "本書はマヤ暦（ツォルキン）に基づく鑑定資料です。"),
            null);
    }

    private static void Header(PageDescriptor page, PdfReportContext c, string name)
    {
        // 様 is added only when the trimmed name does not already end with it: "山田花子" shows as
        // "山田花子 様", while "山田花子様 " is kept as given, trailing space included.
        var shown = name.TrimEnd().EndsWith('様') ? name : name + " 様";
        page.Header().PaddingBottom(8).Row(row =>
        {
            row.RelativeItem().Text(shown).FontSize(8.5f).FontColor(c.Palette.SubInk);
            row.RelativeItem().AlignRight().Text(c.Profile.Brand).FontSize(8.5f).FontColor(c.Palette.SubInk);
        });
    }

    /// <summary>
    /// Returns a new list of the summary rows whose Group equals one of the names exactly, in
    /// request order; null or empty SummaryLines gives an empty list, never null.
    /// </summary>
    private static List<ReadingLineDto> Rows(ReportExportRequest r, params string[] groups)
    {
        if (r.SummaryLines is not { Count: > 0 })
        {
            return [];
        }

        return r.SummaryLines.Where(x => groups.Contains(x.Group)).ToList();
    }

    /// <summary>
    /// Always adds a page; when no rows match, the table shows "no data".
    /// </summary>
    private static void TablePage(IDocumentContainer doc, PdfReportContext c, string name, string title, string sub, ReportExportRequest r, params string[] groups)
    {
        var rows = Rows(r, groups);
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                col.Item().PaddingTop(12).Element(e => FactTable(e, c, rows));
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>要約リスト（項目／結果／補足）を、鑑定書らしくボーダー付きの表にする。</summary>
    private static void FactTable(IContainer container, PdfReportContext c, IReadOnlyList<ReadingLineDto> rows)
    {
        var p = c.Palette;
        container.Table(t =>
        {
            // The label column is fixed at 100 points, and the value and note columns share the
            // rest in a 2:3 ratio.
            t.ColumnsDefinition(cd => { cd.ConstantColumn(100); cd.RelativeColumn(2); cd.RelativeColumn(3); });
            t.Header(h => { foreach (var x in new[] { "項目", "結果", "補足" }) h.Cell().Background(p.Navy).Padding(5).Text(x).FontSize(9.5f).SemiBold().FontColor("#FFFFFF"); });
            if (rows.Count == 0) { t.Cell().ColumnSpan(3).BorderBottom(1).BorderColor(p.Line).Padding(6).Text("該当データなし").FontSize(9.5f); return; }
            int n = 0;
            foreach (var row in rows)
            {
                // Rows are shaded alternately only when PremiumInnerPages is set; n counts from
                // zero, so the second, fourth and later even-numbered rows get the washi colour.
                var bg = c.PremiumInnerPages && n % 2 == 1 ? p.Washi : "#FFFFFF";
                t.Cell().Background(bg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Label).FontSize(9.5f).SemiBold();
                t.Cell().Background(bg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Value).FontSize(9.5f);
                t.Cell().Background(bg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(row.Note).FontSize(9).FontColor(p.Navy);
                n++;
            }
        });
    }

    private static void Narrative(IDocumentContainer doc, PdfReportContext c, string name, string text, string title, string sub, params string[] headingPrefixes)
    {
        // Keeps, in reading-text order, the sections whose body is not blank and whose heading
        // starts (ordinal) with any prefix given. With no prefixes, or no match, no page is added.
        var sections = PdfReportComponents.SplitReadingTextOrdered(text)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .Where(s => headingPrefixes.Any(k => s.Heading.StartsWith(k, StringComparison.Ordinal)))
            .ToList();
        if (sections.Count == 0) return;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                foreach (var (heading, body) in sections)
                {
                    // Each section's own heading is printed above its body, under the page title.
                    col.Item().PaddingTop(15).Element(e => PdfReportComponents.SectionHeading(e, c, heading));
                    col.Item().PaddingTop(6).Text(body).FontSize(11).LineHeight(1.78f).FontColor(c.Palette.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static bool TryGetSvg(ReportExportRequest r, int index, out string svg)
    {
        // Slot 0 is the Tzolkin board, 1 the oracle figure, 2 the 52-year graph and 3 the
        // compatibility chart, going by the callers. An index past the end or a blank entry
        // returns false with an empty string.
        if (r.ChartSvgs is { Count: > 0 } list && list.Count > index && !string.IsNullOrWhiteSpace(list[index]))
        {
            svg = list[index];
            return true;
        }

        svg = string.Empty;
        return false;
    }

    private static void FigureBlock(ColumnDescriptor col, ReportExportRequest r, PdfReportContext c, int index, string title, float width)
    {
        var p = c.Palette;
        // The title and the figure share one ShowEntire column, so the heading stays on the same
        // page as its picture.
        col.Item().PaddingTop(12).ShowEntire().Column(inner =>
        {
            inner.Item().Text(title).FontSize(11).SemiBold().FontColor(p.Navy);
            if (TryGetSvg(r, index, out var svg))
            {
                // The figure is centred on a washi panel, and width sets the figure's width in
                // points.
                inner.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).AlignCenter().Width(width)
                    .Svg(svg);
            }
            else
            {
                // Without an SVG, a bordered placeholder line is printed, so the page still
                // appears in the same place.
                inner.Item().PaddingTop(6).Border(1).BorderColor(p.Line).Padding(10).Text("図版なし（画面から出力すると盤図が入ります）").FontSize(9.5f).FontColor(p.SubInk);
            }
        });
    }

    private static void FigurePage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name, int index, string title, string sub, float width)
    {
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                // The title is shown twice: once as the page heading and again above the figure.
                FigureBlock(col, r, c, index, title, width);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>要約版：出生キンの概要表とツォルキン盤。</summary>
    private static void OverviewAndBoard(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var rows = Rows(r, "概要");
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "出生キンの概要とツォルキン盤", "紋章・音・色・波・城・採用した閏日方式");
                col.Item().PaddingTop(10).Element(e => FactTable(e, c, rows));
                // A narrower board, 300 points against 420 on the standard board page, so the
                // table and the board can share the page.
                FigureBlock(col, r, c, MayaPdfContract.ChartTzolkin, "ツォルキン盤", 300);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>オラクル5点の図と一覧。</summary>
    private static void OraclePage(
        IDocumentContainer doc,
        ReportExportRequest r,
        PdfReportContext c,
        string name,
        string title,
        string sub,
        bool withReading,
        string? appendReadingHeading = null)
    {
        var rows = Rows(r, "オラクル");
        var p = c.Palette;
        // The trimmed reading section whose title equals appendReadingHeading exactly; null when
        // no heading is asked for or the body is missing or blank.
        var appended = appendReadingHeading is null
            ? null
            : PdfReportComponents.SplitReadingText(r.ReadingText).TryGetValue(appendReadingHeading, out var b)
                && !string.IsNullOrWhiteSpace(b)
                ? b.Trim()
                : null;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
            PdfReportComponents.AddHeading(col, c, title, sub);
            // The figure is 270 points wide when a reading is appended; otherwise it is 300 with
            // row notes or 260 without.
            FigureBlock(col, r, c, MayaPdfContract.ChartOracle, "オラクル図", appended is null
                ? (withReading ? 300 : 260)
                : 270);
            if (rows.Count == 0)
            {
                col.Item().PaddingTop(10).Text("該当データなし").FontSize(10).FontColor(p.SubInk);
            }

            foreach (var row in rows)
            {
                col.Item().PaddingTop(10).ShowEntire().Column(inner =>
                {
                    inner.Item().Text(row.Label + "　" + row.Value).FontSize(11).SemiBold().FontColor(p.Enji);
                    // Row notes print only when withReading is set and the note is not blank.
                    if (withReading && !string.IsNullOrWhiteSpace(row.Note)) inner.Item().PaddingTop(2).Text(row.Note).FontSize(10).LineHeight(1.55f);
                });
            }

            if (appended is not null)
            {
                col.Item().PaddingTop(12).ShowEntire().Column(inner =>
                {
                    inner.Item().Element(e => PdfReportComponents.SectionHeading(e, c, appendReadingHeading!));
                    inner.Item().PaddingTop(4).Text(appended).FontSize(10).LineHeight(1.55f).FontColor(p.Ink);
                });
            }
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>52年運命周期表と周期グラフ。</summary>
    private static void LifeCyclePages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var rows = Rows(r, "52年周期");
        var p = c.Palette;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "52年運命周期", "0歳から52歳までの年回りのキン（生まれた日のキンから52年で一巡）");
                FigureBlock(col, r, c, MayaPdfContract.ChartLifeCycle, "52年周期グラフ", 440);
                col.Item().PaddingTop(12).Table(t =>
                {
                    // The columns come from LifeColumns: seven fixed widths and one relative
                    // heading column.
                    t.ColumnsDefinition(cd => { foreach (var (_, w) in LifeColumns) { if (w > 0) cd.ConstantColumn(w); else cd.RelativeColumn(); } });
                    t.Header(h => { foreach (var (label, _) in LifeColumns) h.Cell().Background(p.Navy).Padding(3).AlignMiddle().Text(label).FontSize(8).SemiBold().FontColor("#FFFFFF"); });
                    if (rows.Count == 0) { t.Cell().ColumnSpan((uint)LifeColumns.Length).Padding(6).Text("該当データなし").FontSize(9); return; }
                    foreach (var row in rows)
                    {
                        // Cell 0 is the row label; cells 1 to 7 take the pipe-separated parts in
                        // order with the colour (part 5) skipped, as the lifetime rows do, so the
                        // relation and headline land under their columns; blank when there are fewer.
                        var parts = row.Value.Split(MayaPdfContract.LifeCycleSeparator); var cells = new string[LifeColumns.Length];
                        cells[0] = row.Label;
                        for (int i = 1; i < cells.Length; i++) { int k = i < 6 ? i - 1 : i; cells[i] = k < parts.Length ? parts[k] : ""; }
                        // The same C and G markers as the lifetime rows: C shades the row and
                        // makes it semibold, and G adds ● after the kin in column 2.
                        var current = row.Note.Contains('C'); var gap = row.Note.Contains('G');
                        var bg = current ? p.Washi : "#FFFFFF";
                        for (int i = 0; i < cells.Length; i++)
                        {
                            var cell = cells[i] + (i == 2 && gap ? "●" : "");
                            var run = t.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).AlignMiddle().Text(cell).FontSize(8);
                            if (current) run.SemiBold();
                        }
                    }
                });
                col.Item().PaddingTop(6).Text("●は黒キン、背景色の行は基準日時点の年齢です。").FontSize(8.5f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>締めページ：総合所見・鑑定士メモ・免責事項。</summary>
    private static void Closing(IDocumentContainer doc, PdfReportContext c, string name, string text, string summaryHeading)
    {
        var p = c.Palette;
        // Usage notes come from the reading section titled "ご利用にあたって"; they are empty when it is
        // missing.
        var notes = PdfReportComponents.SplitReadingText(text).TryGetValue("ご利用にあたって", out var n) ? n : "";
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "総合所見・ご利用にあたって", null);
                // The summary box holds the first paragraph of the section titled summaryHeading,
                // so each report kind passes its own heading.
                col.Item().PaddingTop(12).ShowEntire().Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14).Text(PdfReportComponents.FirstParagraph(text, summaryHeading)).FontSize(10.5f).LineHeight(1.6f);
                col.Item().PaddingTop(16).Text("鑑定士メモ").FontSize(11).SemiBold().FontColor(p.Navy);
                // An empty bordered box 110 points tall under the memo heading; nothing is written
                // into it.
                col.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(110).Padding(8).Text("").FontSize(10);
                col.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The disclaimer is the profile's text, then the usage notes on a new line when
                // present, then a fixed line about copying.
                col.Item().PaddingTop(4)
                    .Text(c.Profile.Disclaimer + (string.IsNullOrWhiteSpace(notes) ? "" : "\n" + notes) + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }
}
