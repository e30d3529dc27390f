/*
 * Defines two premium-only report designs and a resolver that checks them before deferring to the
 * shared theme lookup.
 */
using FortuneKit.Pdf;

namespace MayaPro.Pdf;

/// <summary>
/// プレミアム限定の鑑定書デザインと、その id の解決。
/// </summary>
public static class MayaPremiumDesignThemes
{
    /// <summary>プレミアム版として構成されているかどうか。</summary>
    private const bool IsPremiumBuild = true;

    /// <summary>プレミアム限定のデザイン定義。</summary>
    public static ReportDesignTheme Kohaku { get; } = new(
        "kohaku", "琥珀（プレミアム限定）",
        new PdfPalette("#4A3416", "#B88A2E", "#9C5A12", "#E6D6B8", "#F8F0DF", "#2A1E0C", "#6B5733"),
        CardCss: "",
        PageBgOverride: "#FCF8EE",
        Premium: true);

    /// <summary>
    /// Same shape as Kohaku: a palette, empty card CSS, a page background override and the premium
    /// flag set.
    /// </summary>
    public static ReportDesignTheme Shikon { get; } = new(
        "shikon", "紫紺（プレミアム限定）",
        new PdfPalette("#2C2152", "#9C8FB8", "#5B3F91", "#D6D0E6", "#EFEBF7", "#1B1533", "#4D4570"),
        CardCss: "",
        PageBgOverride: "#F7F5FB",
        Premium: true);

    /// <summary>
    /// Resolve searches this list first and ignores letter case, e.g. "KOHAKU" returns Kohaku. An
    /// id matching neither, including null, is passed on to ReportDesignThemes.Resolve.
    /// </summary>
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } = [Kohaku, Shikon];

    /// <summary>プレミアム限定 id を解決する。該当しない id は <see cref="ReportDesignThemes.Resolve"/> へ委ねる。</summary>
    public static ReportDesignTheme Resolve(string? id)
        => PremiumOnly.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase))
            ?? ReportDesignThemes.Resolve(id);
}
