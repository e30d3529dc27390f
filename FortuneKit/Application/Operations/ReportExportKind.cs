/*
 * The kinds of reading report. The screens name them ReadingReport, ReadingSummary,
 * CompatibilityReport and LifetimeReport, the PDF side Standard, Summary, Compatibility, LifeCycle
 * and Lifetime: each pair is one kind, and the 52-year and lifetime reports share one value (the
 * exporter tells them apart by the request's theme). Values are compared, never printed by name.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の種類。</summary>
public enum ReportExportKind
{
    /// <summary>標準鑑定書。</summary>
    Standard,
    /// <summary>要約鑑定書。</summary>
    Summary,
    /// <summary>52年運命周期・一生鑑定書。</summary>
    LifeCycle,
    /// <summary>相性鑑定書。</summary>
    Compatibility,
    /// <summary>画面のプレビュー用（標準の体裁で出す）。</summary>
    Preview,

    /// <summary><see cref="Standard"/> の画面側の名前。</summary>
    ReadingReport = Standard,
    /// <summary><see cref="Summary"/> の画面側の名前。</summary>
    ReadingSummary = Summary,
    /// <summary><see cref="LifeCycle"/> の別名。</summary>
    Lifetime = LifeCycle,
    /// <summary><see cref="LifeCycle"/> の画面側の名前。</summary>
    LifetimeReport = LifeCycle,
    /// <summary><see cref="Compatibility"/> の画面側の名前。</summary>
    CompatibilityReport = Compatibility,
}
