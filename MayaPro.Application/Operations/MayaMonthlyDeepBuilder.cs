/*
 * Builds the data for a twelve-month reading of one person in one year. For each month it gets the
 * waves from the engine and builds an entry for every date through MayaToolsKit.Day. That day list
 * is then reused to find each wave's gap days and the month's oracle days. Each month also gets
 * one focal wave. The year-wide parts are added around the months: the birth card, the five oracle
 * cards, the leap-mode label and the card for the person's age that year.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Text.Library;
namespace MayaPro.Application.Operations;

/// <summary>1年12か月の暦読み材料を作る。</summary>
public static class MayaMonthlyDeepBuilder
{
    public static MayaMonthlyDeepData Build(
        MayaProfile profile,
        MayaProfileSettings settings,
        int year)
    {
        var kit = MayaToolsKit.Default;

        // Only the year parts of the calculator's bounds are compared, so a year is rejected
        // before any month is built.
        if (year < KinCalculator.MinDate.Year ||
            year > KinCalculator.MaxDate.Year)
        {
            throw new ArgumentOutOfRangeException(
                nameof(year),
                year,
                "年の受け付け範囲は 1900〜2100 年です。");
        }

        // Age is the plain difference of calendar years and ignores whether the birthday has
        // passed. For example, a person born in 1990 has age 35 for the year 2025.
        var age = year - profile.Subject.BirthDate.Year;
        MayaKinCard? ageKin = null;
        var ageRelation = "";

        // Only ages 0 to 104 get a year card and relation. Outside that range ageKin stays null
        // and ageRelation stays empty.
        if (age is >= 0 and <= MayaLifetimeComposer.MaxAge)
        {
            var yearKin = kit.YearKinAt(profile, settings, age);
            ageKin = RationaleLabels.Card(yearKin, kit.Master);
            ageRelation = RationaleLabels.RelationLabel(
                kit.Resolver.Relation(profile.Birth.Primary, yearKin),
                kit.Text);
        }

        var months = new List<MayaMonthlyDeepMonth>();

        for (var month = 1; month <= 12; month++)
        {
            var waves = kit.Engine.MonthlyWaves(year, month, settings.LeapMode);
            var days = new List<MayaDayEntry>();

            // This list holds every date of the month. It is reused below for both gap days and
            // oracle days.
            for (var day = 1; day <= DateTime.DaysInMonth(year, month); day++)
            {
                days.Add(kit.Day(profile, settings, new DateOnly(year, month, day)));
            }

            var monthWaves = new List<MayaMonthlyDeepWave>();

            foreach (var wave in waves)
            {
                // SealNo is 1-based, so seal 1 is Seals[0].
                var seal = kit.Master.Seals[wave.SealNo - 1];
                var rel = RationaleLabels.SealLevelRelation(profile.Oracle, wave.SealNo);
                // The wave's title and body are filled only when the premium library is enabled;
                // otherwise both stay null.
                var waveEntry = PremiumReadingLibrary.Enabled
                    ? WavespellLibrary.Find(wave.WavespellNo)
                    : null;
                // These are the tones of the wave's first and last day in the month. When they are
                // equal, as in a one-day slice, the label shows one tone; otherwise it shows a
                // range, such as day 5 to day 13.
                var fromTone = kit.Engine.DailyKin(wave.From, settings.LeapMode).Primary.ToneNo;
                var toTone = kit.Engine.DailyKin(wave.To, settings.LeapMode).Primary.ToneNo;
                // Gap days come from this month's day list within the wave's From–To range, as
                // day-of-month labels. An empty result is written as the fixed none text.
                var gapDays = days
                    .Where(x => x.Date >= wave.From && x.Date <= wave.To && x.Kin.IsGap)
                    .Select(x => $"{x.Date.Day}日")
                    .ToList();

                monthWaves.Add(new MayaMonthlyDeepWave(
                    RationaleLabels.WavespellLabel(wave.WavespellNo, kit.Master),
                    seal.Name,
                    RationaleLabels.ColorName(seal.Color),
                    seal.Keyword,
                    seal.Nature,
                    $"{wave.From.Month}月{wave.From.Day}日〜{wave.To.Month}月{wave.To.Day}日",
                    fromTone == toTone
                        ? $"波の{fromTone}日目"
                        : $"波の{fromTone}日目〜{toTone}日目",
                    wave.DayCount,
                    wave.GapDayCount,
                    gapDays.Count == 0 ? "なし" : string.Join("・", gapDays),
                    RationaleLabels.SealLevelRelationLabel(rel, kit.Text),
                    kit.Text.FindFortune(MayaTextKeys.MonthRelationKey(rel)) ?? "",
                    waveEntry?.Title,
                    waveEntry?.Body));
            }

            // The focal wave is the one that covers the most days, with ties going to the earliest
            // start. First requires MonthlyWaves to return at least one wave.
            var focal = waves
                .OrderByDescending(w => w.DayCount)
                .ThenBy(w => w.From)
                .First();
            var focalRel = RationaleLabels.SealLevelRelation(profile.Oracle, focal.SealNo);
            // Oracle days are taken from the whole month, not only from the focal wave, and are
            // joined with a full-width space.
            var oracleDays = days.Where(x => x.IsOracleDay).ToList();

            months.Add(new MayaMonthlyDeepMonth(
                month,
                RationaleLabels.WavespellLabel(focal.WavespellNo, kit.Master),
                RationaleLabels.SealLevelRelationLabel(focalRel, kit.Text),
                monthWaves,
                days.Count(x => x.Kin.IsGap),
                oracleDays.Count == 0
                    ? "なし"
                    : string.Join(
                        "　",
                        oracleDays.Select(x => $"{x.Date.Day}日（{x.OracleRole}）"))));
        }

        var birthCard = RationaleLabels.Card(profile.Birth.Primary, kit.Master);
        var oracle = string.Join(
            "　",
            kit.OracleCards(profile).Select(o => o.Role + "＝" + o.Card.KinLabel));
        var leapModeLabel = RationaleLabels.LeapModeLabel(settings.LeapMode);

        return new MayaMonthlyDeepData(
            year,
            birthCard,
            oracle,
            leapModeLabel,
            age is >= 0 and <= MayaLifetimeComposer.MaxAge ? age : null,
            ageKin,
            ageRelation,
            months);
    }
}
