/*
 * Carries one day's finished reading as immutable data: the day's card, an optional alternate
 * card, relation and phase texts, optional gap text, and rows for a month calendar.
 */
using MayaPro.Core;

namespace MayaPro.Application.Readings;

public sealed record MayaDayFortuneSection
{
    public required DateOnly Date { get; init; }
    public required string DateLabel { get; init; }
    public required string IntroText { get; init; }

    public required MayaKinCard DayCard { get; init; }
    /// <summary>
    /// May be null, so callers must check it before use; every required member must be set in the
    /// object initializer or the code will not compile.
    /// </summary>
    public MayaKinCard? AlternateDayCard { get; init; }

    public required string RelationLabel { get; init; }
    public required string RelationText { get; init; }

    public required string PhaseLabel { get; init; }
    public required string PhaseText { get; init; }

    public string? GapText { get; init; }

    /// <summary>
    /// Record equality compares this list by reference, so sections holding equal rows in different
    /// lists are unequal.
    /// </summary>
    public required IReadOnlyList<MayaDayCalendarRow> MonthCalendar { get; init; }
}

public sealed record MayaDayCalendarRow
{
    public required DateOnly Date { get; init; }
    public required string DateLabel { get; init; }
    public required string KinLabel { get; init; }
    public required string SealName { get; init; }
    public required string ToneLabel { get; init; }
    public required string RelationLabel { get; init; }
    public required bool IsGap { get; init; }
    public required bool IsBaseDate { get; init; }
}
