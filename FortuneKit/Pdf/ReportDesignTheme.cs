/*
 * Report designs: a palette with an optional page colour, and the built-in design that unknown or
 * missing ids fall back to. Products may add their own designs and resolve them first.
 */
namespace FortuneKit.Pdf;

/// <summary>鑑定書のデザイン（配色・ページ色・プレミアム扱い）。</summary>
public sealed record ReportDesignTheme(
    string Id,
    string DisplayName,
    PdfPalette Palette,
    string CardCss,
    string? PageBgOverride,
    bool Premium);

/// <summary>標準の鑑定書デザインと id の解決。</summary>
public static class ReportDesignThemes
{
    /// <summary>藍と臙脂の標準デザイン。</summary>
    public static ReportDesignTheme Classic { get; } = new(
        "classic", "標準（藍・臙脂）",
        new PdfPalette("#1F2A44", "#B08D3C", "#7A3B2E", "#C9C2B4", "#F4EFE4", "#222222", "#5E5A52"),
        CardCss: "",
        PageBgOverride: null,
        Premium: false);

    /// <summary>標準で選べるデザイン。</summary>
    public static IReadOnlyList<ReportDesignTheme> All { get; } = [Classic];

    /// <summary>id（大文字小文字を区別しない）のデザイン。見つからない id と null は標準デザイン。</summary>
    public static ReportDesignTheme Resolve(string? id) =>
        All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase)) ?? Classic;
}
