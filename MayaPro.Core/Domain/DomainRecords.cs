/*
 * Immutable records with value equality that hold calendar reference data, a day's five related
 * Kin values, and the result of mapping a date.
 */
namespace MayaPro.Core.Domain;

public sealed record Seal(
    int No,
    string Name,
    string Reading,
    Color Color,
    string Keyword,
    string Nature,
    string Person,
    string Strength,
    string Caution);

public sealed record Tone(
    int No,
    string Name,
    string Keyword,
    string Phase);

public sealed record Castle(
    int No,
    string Color,
    string Direction,
    string Theme);

public sealed record Wavespell(
    int No,
    int StartKin,
    int SealNo);

public sealed record Oracle(
    Kin Destiny,
    Kin Guide,
    Kin Analog,
    Kin Antipode,
    Kin Occult);

/// <summary>
/// Alternate is nullable, so consumers must handle its absence and not assume a second result
/// exists beside Primary.
/// </summary>
public sealed record KinResolution(
    Kin Primary,
    Kin? Alternate,
    LeapMode Mode,
    bool IsLeapAffected,
    bool IsOutsideLookupRange);
