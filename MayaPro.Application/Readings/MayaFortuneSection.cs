/*
 * Immutable records carry a Maya-calendar reading: one yearly section with its year card and
 * texts, and a monthly section whose month rows each hold their own list of wave rows. Every
 * required property must be set in an object initializer, and init-only setters fix the values
 * after construction.
 */
namespace MayaPro.Application.Readings;

/// <summary>
/// 年運の節（誕生日から次の誕生日の前日までの1年）。
/// </summary>
public sealed record MayaYearFortuneSection
{
    public required int Age { get; init; }

    /// <summary>期間の表示（例: 2025年5月10日〜2026年5月9日）。</summary>
    public required string PeriodLabel { get; init; }

    /// <summary>
    /// Nothing here checks that PeriodStart falls on or before PeriodEnd or that either matches
    /// PeriodLabel, so whoever builds the record must keep them in step.
    /// </summary>
    public required DateOnly PeriodStart { get; init; }

    public required DateOnly PeriodEnd { get; init; }

    public required MayaKinCard YearCard { get; init; }

    public required string RelationLabel { get; init; }

    public required string RelationText { get; init; }

    public required string Headline { get; init; }

    public required string PhaseLabel { get; init; }

    public required string ToneYearText { get; init; }

    /// <summary>
    /// GapText and CycleNote are the only optional fields of the yearly section and stay null when
    /// not set.
    /// </summary>
    public string? GapText { get; init; }

    public string? CycleNote { get; init; }

    public required string IndexNote { get; init; }
}

/// <summary>
/// 月に掛かるウェイブスペル1つの行。
/// </summary>
public sealed record MayaMonthWaveRow
{
    public required string WaveLabel { get; init; }

    public required string SealName { get; init; }

    public required string ColorName { get; init; }

    public required string PeriodLabel { get; init; }

    /// <summary>
    /// DayCount and GapDayCount are plain ints with no range check.
    /// </summary>
    public required int DayCount { get; init; }

    /// <summary>
    /// 黒キンの日数。
    /// </summary>
    public required int GapDayCount { get; init; }
}

/// <summary>
/// 月運の1か月分の行（基準月から最大12か月）。
/// </summary>
public sealed record MayaMonthRow
{
    public required int Year { get; init; }

    /// <summary>1〜12。</summary>
    public required int Month { get; init; }

    /// <summary>例: 2026年5月</summary>
    public required string MonthLabel { get; init; }

    /// <summary>
    /// その月の主役のウェイブスペルの表示。
    /// </summary>
    public required string MainWaveLabel { get; init; }

    /// <summary>
    /// 主役のウェイブスペル番号。
    /// </summary>
    public int MainWavespellNo { get; init; }

    public required string MainSealName { get; init; }

    public required string MainColorName { get; init; }

    /// <summary>
    /// 主役の波の紋章とオラクルとの関係の表示。
    /// </summary>
    public required string RelationLabel { get; init; }

    /// <summary>月運の本文。</summary>
    public required string Text { get; init; }

    /// <summary>
    /// GapDayCount must always be given, while GapNote may stay null.
    /// </summary>
    public required int GapDayCount { get; init; }

    public string? GapNote { get; init; }

    /// <summary>
    /// その月に掛かるウェイブスペルの行。
    /// </summary>
    public required IReadOnlyList<MayaMonthWaveRow> Waves { get; init; }
}

/// <summary>
/// Record equality compares Months, and Waves in each row, by list reference, so two sections with
/// equal contents in separate lists are not equal.
/// </summary>
public sealed record MayaMonthFortuneSection
{
    /// <summary>月運の冒頭文。</summary>
    public required string IntroText { get; init; }

    /// <summary>月ごとの行（最大12か月）。</summary>
    public required IReadOnlyList<MayaMonthRow> Months { get; init; }
}
