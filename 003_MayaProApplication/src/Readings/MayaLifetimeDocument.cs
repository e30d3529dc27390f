/*
 * Carries the composed lifetime table: every row, the same rows split into eight blocks, the
 * relation list, intro and summary texts, a gap-age label and deep dives; the optional members
 * default to empty rather than null.
 */
using MayaPro.Core.Domain;

namespace MayaPro.Application.Readings;

/// <summary>
/// 年回りのキン表のドキュメント（GM-30）。
/// 年回りのキンは 52 年で一巡するため、
/// 0〜104 歳は 8 つの区切りで表示する。
/// </summary>
public sealed class MayaLifetimeDocument
{
    public required MayaSubject Subject { get; init; }
    public required IReadOnlyList<MayaLifetimeRow> Rows { get; init; }
    public required IReadOnlyList<MayaLifetimeBlock> Blocks { get; init; }
    public required IReadOnlyList<MayaLifetimeRelation> Relations { get; init; }
    public string IntroText { get; init; } = string.Empty;
    public string GapAgesLabel { get; init; } = string.Empty;
    public string SummaryText { get; init; } = string.Empty;

    /// <summary>掘り下げ（MD-07）。関係の掘り下げと、生涯の区切りごとの掘り下げ。</summary>
    public IReadOnlyList<MayaDeepDive> DeepDives { get; init; } = System.Array.Empty<MayaDeepDive>();
}
