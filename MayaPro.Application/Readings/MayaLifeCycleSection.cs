/*
 * Holds a life-cycle table as immutable data: intro text plus one row per year of age, each giving
 * that year's kin, seal, tone, castle, color, relation and headline, with flags for gap years and
 * the current year.
 */
using MayaPro.Core;

namespace MayaPro.Application.Readings;

public sealed record MayaLifeCycleSection
{
    public required string IntroText { get; init; }
    /// <summary>
    /// Compared by reference in record equality, not row by row.
    /// </summary>
    public required IReadOnlyList<MayaLifeCycleRow> Rows { get; init; }
}

public sealed record MayaLifeCycleRow
{
    public required int Age { get; init; }
    public required int Year { get; init; }
    public required int KinNumber { get; init; }
    public required string KinLabel { get; init; }
    public required string SealName { get; init; }
    public required int ToneNo { get; init; }
    public required string ToneLabel { get; init; }
    public required int CastleNo { get; init; }
    public required string CastleLabel { get; init; }
    public required string ColorName { get; init; }
    public required string RelationLabel { get; init; }
    public required string Headline { get; init; }
    public required bool IsGap { get; init; }
    public required bool IsCurrent { get; init; }
}
