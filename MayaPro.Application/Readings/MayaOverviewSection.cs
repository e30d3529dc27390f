/*
 * Holds the finished values for a birth-day summary section as an immutable record: one card for
 * the birth day, the age, and the seal, tone, wave, colour, castle and ruleset texts shown beside
 * it. Every member except the three nullable ones must be set in the object initializer. Values
 * are only held here, never computed or cross-checked, so whoever builds the record keeps Age and
 * the texts consistent with Birth.
 */
using MayaPro.Core;

namespace MayaPro.Application.Readings;

/// <summary>
/// 出生キンを中心にした総合サマリー節。
/// </summary>
public sealed record MayaOverviewSection
{
    public required MayaKinCard Birth { get; init; }

    public required int Age { get; init; }

    public required string SealKeyword { get; init; }

    public required string SealNature { get; init; }

    public required string SealPerson { get; init; }

    public required string SealStrength { get; init; }

    public required string SealCaution { get; init; }

    public required string ToneKeyword { get; init; }

    public required string TonePhaseLabel { get; init; }

    public required string WavePositionLabel { get; init; }

    public required string WaveThemeSealName { get; init; }

    public required string ToneNatureText { get; init; }

    public required string ColorText { get; init; }

    public required string WavespellText { get; init; }

    public required string CastleText { get; init; }

    /// <summary>
    /// GapText, AlternateModeLabel and AlternateBirth are optional and stay null when the
    /// initializer leaves them out.
    /// </summary>
    public string? GapText { get; init; }

    public required string RulesetDisplayName { get; init; }

    public required string RulesetVersion { get; init; }

    public required string LeapModeLabel { get; init; }

    public required string MasterNote { get; init; }

    public required bool IsLeapAffected { get; init; }

    public string? AlternateModeLabel { get; init; }

    public MayaKinCard? AlternateBirth { get; init; }

    public required bool IsOutsideLookupRange { get; init; }
}
