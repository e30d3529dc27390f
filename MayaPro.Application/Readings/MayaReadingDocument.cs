/*
 * Immutable records that gather one finished reading into a single object: the subject, profile,
 * base-day kin, each themed and timed fortune section, the classic calendar rows for birth and
 * base date, and the notes. Every member except the deep dives is marked required, so the compiler
 * rejects an object initializer that leaves any of them unset.
 */
using System;
using System.Collections.Generic;
using MayaPro.Core.Domain;
using FortuneKit.Domain;

namespace MayaPro.Application.Readings;

public sealed record MayaReadingDocument
{
    public required MayaSubject Subject { get; init; }
    public required MayaProfile Profile { get; init; }
    public required Kin BaseDayKin { get; init; }
    public required MayaOverviewSection Overview { get; init; }
    public required MayaOracleSection Oracle { get; init; }
    public required IReadOnlyList<MayaThemeSection> Themes { get; init; }
    public required MayaYearFortuneSection YearFortune { get; init; }
    public required MayaMonthFortuneSection MonthFortune { get; init; }
    public required MayaDayFortuneSection DayFortune { get; init; }
    public required MayaLifeCycleSection LifeCycle { get; init; }
    public required MayaClassicSection Classic { get; init; }
    public required MayaNotesSection Notes { get; init; }
    public required string AiSummary { get; init; }
    /// <summary>
    /// Defaults to an empty array, so a reading without deep dives can be iterated with no null
    /// check.
    /// </summary>
    public IReadOnlyList<MayaDeepDive> DeepDives { get; init; } = Array.Empty<MayaDeepDive>();
}

public sealed record MayaClassicSection
{
    public required string Note { get; init; }
    public required MayaClassicDateRow Birth { get; init; }
    public required MayaClassicDateRow BaseDate { get; init; }
}

public sealed record MayaClassicDateRow
{
    public required string DateLabel { get; init; }
    public required string LongCount { get; init; }
    public required string Tzolkin { get; init; }
    public required string Haab { get; init; }
}

public sealed record MayaNotesSection
{
    public required string Disclaimer { get; init; }
    public required string IndexNote { get; init; }
    /// <summary>
    /// The leap and outside-range notes stay null when they do not apply, while the disclaimer and
    /// index note must always be given.
    /// </summary>
    public string? LeapNote { get; init; }
    public string? OutsideRangeNote { get; init; }
}

/// <summary>鑑定の組成口。</summary>
public interface IMayaReadingComposer
{
    /// <summary>鑑定文書を組む。</summary>
    MayaReadingDocument Compose(MayaReadingRequest request);
}
