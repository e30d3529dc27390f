/*
 * Shared building blocks for the exported PDFs. CreateContext registers the bundled fonts and
 * builds the context that every other helper reads for palette, profile and trial state. AddPage
 * assembles each page in a fixed order: layout, header, body, footer. AddClosingPage builds on
 * AddPage, and DataTable renders tables inside a page column. Validate and SafeName prepare inputs
 * and file names for the exporters.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using MayaPro.Application.Readings;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>エクスポートPDF（鑑定書・予報・暦表）共通のヘルパー。</summary>
internal static class ToolsPdfCommon
{
    public const string FontName = "MayaMincho";

    public static PdfReportContext CreateContext(PractitionerProfile? profile, bool isTrial, string? designThemeId)
    {
        // Fonts are registered before the context is built, so every page that uses FontName can
        // resolve it from the bundled files under resources/fonts.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        return new PdfReportContext(
            profile ?? FallbackProfile,
            isTrial,
            FontName,
            MayaPremiumDesignThemes.Resolve(designThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");
    }

    public static void Validate(string customerName, string outputDirectory)
    {
        if (string.IsNullOrWhiteSpace(customerName)) throw new ArgumentException("Customer name is required.", nameof(customerName));
        if (string.IsNullOrWhiteSpace(outputDirectory)) throw new ArgumentException("Output directory is required.", nameof(outputDirectory));
        // Creating the folder here lets callers write into it straight afterwards; an existing
        // folder is left as it is.
        Directory.CreateDirectory(outputDirectory);
    }

    /// <summary>
    /// Strips full-width and ASCII spaces and the honorific 様, so the customer name can sit inside
    /// a file name.
    /// </summary>
    public static string SafeName(string s) => s.Replace("\u3000", "").Replace(" ", "").Replace("様", "");
    public static string Summary(MayaKinCard k) => $"{k.KinLabel}　{k.SealName}・{k.ToneLabel}（{k.ColorName}）{(k.IsGap ? "・黒キン" : "")}";

    public static void Header(PageDescriptor page, PdfReportContext c, string name)
    {
        // Appends the honorific after a space unless the name, ignoring trailing whitespace,
        // already ends with 様. A name that already ends with 様 is shown unchanged.
        string shown = name.TrimEnd().EndsWith('様') ? name : name + " 様";
        page.Header().PaddingBottom(8).Row(row =>
        {
            row.RelativeItem().Text(shown).FontSize(8.5f).FontColor(c.Palette.SubInk);
            row.RelativeItem().AlignRight().Text(c.Profile.Brand).FontSize(8.5f).FontColor(c.Palette.SubInk);
        });
    }

    public static void AddPage(IDocumentContainer container, PdfReportContext c, string name, Action<ColumnDescriptor> body)
    {
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(body);
            PdfReportComponents.AddFooter(page, c);
        });
    }

    public static void DataTable(ColumnDescriptor col, PdfReportContext c, (string Label, float Width)[] columns,
        IReadOnlyList<string[]> rows, float fontSize = 9f, Func<int, string?>? background = null, float topPadding = 8f,
        string emptyText = "該当する日はありません。")
    {
        var p = c.Palette;
        if (rows.Count == 0)
        {
            col.Item().PaddingTop(topPadding).Text(emptyText).FontSize(10).FontColor(p.SubInk);
            return;
        }

        col.Item().PaddingTop(topPadding).DefaultTextStyle(x => x.LineHeight(1.25f)).Table(t =>
        {
            t.ColumnsDefinition(cd =>
            {
                foreach (var (_, w) in columns)
                {
                    // A positive width gives a fixed-width column; zero or a negative width makes
                    // the column share the remaining space.
                    if (w > 0)
                        cd.ConstantColumn(w);
                    else
                        cd.RelativeColumn();
                }
            });
            t.Header(h =>
            {
                foreach (var (l, _) in columns)
                    h.Cell().Background(p.Navy).Padding(3.5f).Text(l).FontSize(fontSize - 0.4f).FontColor(Colors.White).SemiBold();
            });
            for (int i = 0; i < rows.Count; i++)
            {
                string? bg = background?.Invoke(i);
                // A colour from the callback wins. Otherwise premium inner pages stripe odd rows,
                // so row 0 is white and row 1 gets Washi.
                if (bg is null) bg = c.PremiumInnerPages && i % 2 is 1 ? p.Washi : "#FFFFFF";
                for (int j = 0; j < columns.Length; j++)
                {
                    // Rows shorter than the column list get empty cells, and values beyond the
                    // last column are ignored.
                    string v = j < rows[i].Length ? rows[i][j] : "";
                    // ShowEntire keeps each cell whole on one page rather than splitting it at a
                    // page break.
                    var txt = t.Cell().ShowEntire().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).AlignMiddle().Text(v).FontSize(fontSize);
                    if (j == 0) txt.SemiBold();
                }
            }
        });
    }

    /// <summary>予報・暦表のような「PDFのために組んだ表」の結び文ページ。</summary>
    public static void AddClosingPage(IDocumentContainer container, PdfReportContext c, string name, string title, string body)
    {
        var p = c.Palette;
        AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, title);
            column.Item().PaddingTop(12).Text(body).FontSize(10.5f).LineHeight(1.65f);
            column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
            // The profile's disclaimer is always followed by the fixed notice against
            // reproduction.
            column.Item().PaddingTop(4).Text(c.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                  .FontSize(9.5f).LineHeight(1.6f);
        });
    }

    /// <summary>
    /// Month and day are not zero-padded, so month 3, day 5 renders as 3月5日.
    /// </summary>
    public static string Fmt(DateOnly d) => $"{d.Year}年{d.Month}月{d.Day}日";

    public static readonly bool IsPremiumBuild = true;
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    private static readonly PractitionerProfile FallbackProfile = new(
        "マヤ暦プロ鑑定ソフト",
        "",
        "",
        "#7A3B2E",
        "暦",
        "本書はマヤ暦（ツォルキン）に基づく鑑定資料です。結果を保証するものではなく、医療・法律・投資等の専門的判断の代わりとして利用しないでください。");
}
