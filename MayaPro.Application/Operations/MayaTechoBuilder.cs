/*
 * Builds one calendar year's planner data for a profile. It checks the year, then derives the year
 * card and its relation to the birth kin when the age fits. It lists every wave with its seal and
 * relation to the profile's oracle. For each month it gathers the waves touching that month, the
 * daily entries, the oracle days and the gap days. One shared default kit supplies all master data
 * and text lookups.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;

namespace MayaPro.Application.Operations;

public sealed record MayaTechoMonth(
    int Month,
    IReadOnlyList<MayaTechoMonthWave> Waves,
    string MainWaveLabel,
    string MainRelationLabel,
    string MainRelationText,
    IReadOnlyList<MayaDayEntry> OracleDays,
    int GapDayCount,
    string GapDatesLabel,
    IReadOnlyList<MayaDayEntry> Days);

/// <summary>「年の手帳」に必要なデータ。</summary>
public sealed record MayaTechoData(
    int Year,
    MayaKinCard BirthCard,
    IReadOnlyList<MayaOracleCard> Oracle,
    int? Age,
    DateOnly? Birthday,
    MayaKinCard? YearKin,
    string? YearKinRelationLabel,
    IReadOnlyList<MayaTechoWaveRow> WaveRows,
    IReadOnlyList<MayaTechoMonth> Months);

public static class MayaTechoBuilder
{
    public static MayaTechoData Build(MayaProfile profile, MayaProfileSettings settings, int year)
    {
        MayaToolsKit kit = MayaToolsKit.Default;
        // Rejects years outside the kin calculator's date range before any lookup runs.
        if (year < KinCalculator.MinDate.Year || year > KinCalculator.MaxDate.Year)
        {
            throw new ArgumentOutOfRangeException(nameof(year), year, "年の受け付け範囲は 1900〜2100 年です。");
        }
        // Age is the plain year difference, with no check of month or day, e.g. born 1990 and year
        // 2024 gives 34.
        int age = year - profile.Subject.BirthDate.Year;

        MayaKinCard? yearKin = null;
        DateOnly? birthday = null;
        // Starts as an empty string, so an out-of-range age leaves an empty label rather than
        // null.
        string? yearKinRel = "";
        // The year card and birthday are filled only for ages 0 to 104; otherwise they stay null,
        // and Age is also reported as null.
        if (age is >= 0 and <= MayaLifetimeComposer.MaxAge)
        {
            Kin k = kit.YearKinAt(profile, settings, age);
            yearKin = RationaleLabels.Card(k, kit.Master);
            birthday = MayaToolsKit.BirthdayIn(profile, settings, year);
            string relKey = MayaTextKeys.RelationKey(kit.Resolver.Relation(profile.Birth.Primary, k));
            // Uses a generic relation label when the text set has no entry for the key.
            yearKinRel = kit.Text.FindRelation(relKey)?.Label ?? "関係";
        }

        List<MayaTechoWaveRow> waveRows = [];
        foreach (Wavespell w in kit.Master.Wavespells)
        {
            // Seal numbers are 1-based, so one is subtracted to index the list.
            Seal seal = kit.Master.Seals[w.SealNo - 1];
            string rel = RationaleLabels.SealLevelRelation(profile.Oracle, w.SealNo);
            // Each wave spans 13 kins, so the end kin is the start plus 12, e.g. a start of 1 ends
            // at 13.
            waveRows.Add(new MayaTechoWaveRow(
                w.No, RationaleLabels.WavespellLabel(w.No, kit.Master), seal.Name,
                RationaleLabels.ColorName(seal.Color), w.StartKin, w.StartKin + 12,
                seal.Keyword, RationaleLabels.SealLevelRelationLabel(rel, kit.Text)));
        }

        List<MayaTechoMonth> months = [];
        for (int m = 1; m <= 12; m++)
        {
            var monthWaves = kit.Engine.MonthlyWaves(year, m, settings.LeapMode);
            List<MayaDayEntry> days = [];
            for (int d = 1; d <= DateTime.DaysInMonth(year, m); d++)
            {
                days.Add(kit.Day(profile, settings, new DateOnly(year, m, d)));
            }
            // The main wave is the one with the most days in the month, and ties go to the
            // earliest start. First throws if the month has no waves.
            var main = monthWaves.OrderByDescending(w => w.DayCount).ThenBy(w => w.From).First();
            var mainRel = RationaleLabels.SealLevelRelation(profile.Oracle, main.SealNo);
            // Gap days come from the daily entries. The label joins their day numbers, e.g.
            // 3日・15日, or shows なし when there are none.
            var gapDays = days.Where(x => x.Kin.IsGap).ToList();
            months.Add(new MayaTechoMonth(
                m,
                monthWaves.Select(w =>
                {
                    Seal sw = kit.Master.Seals[w.SealNo - 1];
                    return new MayaTechoMonthWave(
                        RationaleLabels.WavespellLabel(w.WavespellNo, kit.Master), sw.Name,
                        RationaleLabels.ColorName(sw.Color),
                        $"{w.From.Month}月{w.From.Day}日〜{w.To.Month}月{w.To.Day}日", w.DayCount, w.GapDayCount,
                        RationaleLabels.SealLevelRelationLabel(RationaleLabels.SealLevelRelation(profile.Oracle, w.SealNo), kit.Text));
                }).ToList(),
                RationaleLabels.WavespellLabel(main.WavespellNo, kit.Master),
                RationaleLabels.SealLevelRelationLabel(mainRel, kit.Text),
                kit.Text.FindFortune(MayaTextKeys.MonthRelationKey(mainRel)) ?? "",
                days.Where(x => x.IsOracleDay).ToList(),
                gapDays.Count,
                gapDays.Count == 0 ? "なし" : string.Join("・", gapDays.Select(x => $"{x.Date.Day}日")),
                days));
        }

        // The birth card is built from the profile's primary birth kin.
        return new MayaTechoData(year, RationaleLabels.Card(profile.Birth.Primary, kit.Master), kit.OracleCards(profile),
            age is >= 0 and <= MayaLifetimeComposer.MaxAge ? age : null, birthday, yearKin, yearKinRel, waveRows, months);
    }
}
