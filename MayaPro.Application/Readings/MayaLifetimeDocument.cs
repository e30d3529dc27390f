/*
 * Immutable records hold a life-timeline reading: the document holds the subject, a flat row list,
 * age-range blocks each with their own rows, relation themes and texts. Every property but
 * DeepDives is required, so each object initializer must set all of them.
 */
namespace MayaPro.Application.Readings;

public sealed record MayaLifetimeBlock
{
    public required int Index { get; init; }
    public required int FromAge { get; init; }
    public required int ToAge { get; init; }
    public required string Title { get; init; }
    public required string PeriodLabel { get; init; }
    public required string Text { get; init; }
    /// <summary>
    /// Record equality compares this list by reference, so two blocks whose rows sit in different
    /// list instances are never equal.
    /// </summary>
    public required IReadOnlyList<MayaLifetimeRow> Rows { get; init; }
}

public sealed record MayaLifetimeRelation
{
    /// <summary>KinRelation name of the relation (Guide etc.), matched against the rows' RelationKey.</summary>
    public required string RelationKey { get; init; }
    /// <summary>Human-readable label from the relation texts, such as 「ガイド」.</summary>
    public required string Label { get; init; }
    /// <summary>Compact age list: "2, 12, 22, 43, 53, 64, 85, 95".</summary>
    public required string AgesLabel { get; init; }
    public required bool HasAges { get; init; }
    public required string Text { get; init; }
}

public sealed record MayaLifetimeDocument
{
    public required MayaSubject Subject { get; init; }
    public required IReadOnlyList<MayaLifetimeRow> Rows { get; init; }
    public required IReadOnlyList<MayaLifetimeBlock> Blocks { get; init; }
    public required IReadOnlyList<MayaLifetimeRelation> Relations { get; init; }
    public required string IntroText { get; init; }
    public required string GapAgesLabel { get; init; }
    public required string SummaryText { get; init; }
    /// <summary>
    /// Not required: when omitted it is an empty array, so callers can enumerate it without a null
    /// check.
    /// </summary>
    public IReadOnlyList<MayaDeepDive> DeepDives { get; init; } = Array.Empty<MayaDeepDive>();
}
