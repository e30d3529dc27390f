/*
 * Everything a report's page parts read: the practitioner's branding, the trial state with its
 * watermark and title prefix, the registered font family and the design.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

/// <summary>PDF を組むときの共通情報。</summary>
public sealed class PdfReportContext(
    PractitionerProfile profile,
    bool isTrial,
    string fontFamily,
    ReportDesignTheme theme,
    string trialWatermark,
    string trialTitlePrefix)
{
    public PractitionerProfile Profile { get; } = profile;
    public bool IsTrial { get; } = isTrial;
    public string FontFamily { get; } = fontFamily;
    public ReportDesignTheme Theme { get; } = theme;
    public string TrialWatermark { get; } = trialWatermark;
    public string TrialTitlePrefix { get; } = trialTitlePrefix;

    /// <summary>デザインの配色。</summary>
    public PdfPalette Palette => Theme.Palette;

    /// <summary>プレミアムデザインの本文ページ（表の奇数行に色を付ける）。</summary>
    public bool PremiumInnerPages => Theme.Premium;

    /// <summary>体験版なら接頭辞を付けた表題。</summary>
    public string Title(string title) => IsTrial ? TrialTitlePrefix + title : title;
}
