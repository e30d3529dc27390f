/*
 * Holds one year of the lifetime table as immutable display values: age, year, lap, kin labels,
 * relation to the birth kin, and flags for gap and current years.
 */
namespace MayaPro.Application.Readings;

/// <summary>年回り行（年回りのキン表）。</summary>
public sealed record MayaLifetimeRow
{
    public required int Age { get; init; }
    public required int Year { get; init; }

    /// <summary>周。1（0〜51歳）／2（52〜104歳）。</summary>
    public required int Lap { get; init; }
    public required int KinNumber { get; init; }
    public required string KinLabel { get; init; }
    public required string SealName { get; init; }
    public required string ToneLabel { get; init; }
    /// <summary>城の短い表示（括弧書きより前の部分）。</summary>
    public required string CastleShortLabel { get; init; }
    /// <summary>色名。</summary>
    public required string ColorName { get; init; }

    /// <summary>出生キンとの関係の表示名。</summary>
    public required string RelationLabel { get; init; }
    /// <summary>
    /// This is the relation enum name, and the composer matches rows to relations by comparing this
    /// string rather than the label.
    /// </summary>
    public required string RelationKey { get; init; }

    /// <summary>トーンのフェーズ。</summary>
    public required string PhaseShort { get; init; }

    /// <summary>年トーンの短い見出し。</summary>
    public required string Headline { get; init; }
    public required bool IsGap { get; init; }
    public required bool IsCurrent { get; init; }
}
