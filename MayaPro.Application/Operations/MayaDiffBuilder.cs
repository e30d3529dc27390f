/*
 * Builds a comparison of a profile's reading between two dates, with reasons attached. Build swaps
 * the dates into order and checks their range, then snapshots each endpoint through StateOn. It
 * then collects birthday events up to a year past the later date, and wave changes up to 90 days
 * past it. Older wave events are capped, and the 14 days starting at the later date are added.
 * Every value comes from the shared MayaToolsKit.Default instance.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;

namespace MayaPro.Application.Operations;

/// <summary>
/// 別日時との差分構築の状態スナップショット（年・波の代表）。
/// </summary>
public sealed record MayaDiffState(
    DateOnly Date,
    int Age,
    MayaKinCard YearKin,
    string YearRelationLabel,
    string MonthMainWaveLabel,
    string MonthMainRelationLabel,
    MayaDayEntry Day);

/// <summary>
/// 別日時との差分構築の結果。
/// </summary>
public sealed record MayaDiffData(
    DateOnly From,
    DateOnly To,
    MayaKinCard BirthCard,
    MayaDiffState FromState,
    MayaDiffState ToState,
    bool YearChanged,
    bool MonthWaveChanged,
    bool DayKinChanged,
    IReadOnlyList<MayaChangeEvent> YearEvents,
    IReadOnlyList<MayaChangeEvent> WaveEvents,
    IReadOnlyList<MayaDayEntry> UpcomingDays,
    string LeapModeLabel,
    int OmittedWaveEvents = 0)
{
    /// <summary>総イベント数（年回り＋波）。</summary>
    public int EventCount => YearEvents.Count + WaveEvents.Count;
}

/// <summary>
/// 別日時との差分を、理由（出生キン・オラクル・ツォルキン）つきで説明する。
/// </summary>
public static class MayaDiffBuilder
{
    /// <summary>差分画面で先読みする日数（Day ペイン）。</summary>
    public const int UpcomingDayCount = 14;

    /// <summary>まだ来ていない波の主題変化を数える先読み範囲（日）。</summary>
    public const int UpcomingWaveDays = 90;

    /// <summary>「前回から今日まで」の波イベントとして残す直近の最大件数。</summary>
    public const int MaxSinceLastWaveEvents = 10;

    /// <summary>
    /// The change flags compare the two snapshots by year kin number, main wave label and day kin
    /// number. Year and wave events are found by separate scans and do not depend on these flags.
    /// </summary>
    public static MayaDiffData Build(MayaProfile profile, MayaProfileSettings settings, DateOnly from, DateOnly to)
    {
        var kit = MayaToolsKit.Default;

        // Swapping here means callers may pass the dates in either order; everything below assumes
        // from <= to.
        if (to < from) { (from, to) = (to, from); }
        if (!MayaToolsKit.InRange(from) || !MayaToolsKit.InRange(to))
        {
            throw new ArgumentOutOfRangeException(nameof(from), from, "日付の受け付け範囲は 1900-01-01〜2100-12-31 です。");
        }

        var fromState = StateOn(kit, profile, settings, from);
        var toState = StateOn(kit, profile, settings, to);

        var yearEvents = new List<MayaChangeEvent>();
        // The loop runs to to.Year + 1 so that the next birthday after the later date can also be
        // found.
        for (var y = from.Year; y <= to.Year + 1; y++)
        {
            var birthday = MayaToolsKit.BirthdayIn(profile, settings, y);
            // Only birthdays in the window (from, to + 1 year] are kept. For example, with from
            // 2020-05-01, to 2024-03-01 and a birthday on June 10, the loop keeps the birthdays
            // from 2020-06-10 to 2024-06-10. It skips 2025-06-10 because that date is after
            // 2025-03-01. The 2024 one is labelled as coming up because it is after to.
            if (birthday <= from || birthday > to.AddYears(1) || !MayaToolsKit.InRange(birthday)) { continue; }
            var age = MayaToolsKit.AgeOn(profile, settings, birthday);
            var kin = kit.YearKinAt(profile, settings, age);
            var card = RationaleLabels.Card(kin, kit.Master);
            // If no relation text is found for the key, the generic label is used instead of
            // failing.
            var relation = kit.Text.FindRelation(MayaTextKeys.RelationKey(kit.Resolver.Relation(profile.Birth.Primary, kin)))?.Label ?? "関係";
            yearEvents.Add(new MayaChangeEvent(
                birthday,
                birthday > to ? "今後の誕生日" : "前回から今日まで",
                $"{age}歳の年回りキン　{card.KinLabel}（{card.SealName}・{card.ToneLabel}）",
                $"出生キンとの関係：{relation}。{(card.IsGap ? "黒キンの年です。" : "")}年回りキンは誕生日で切り替わります。"));
        }

        // 波が切り替わるたびに、新しい波の主題と出生オラクルとの関係を記録する。
        var waveEvents = new List<MayaChangeEvent>();
        var upcomingEnd = to.AddDays(UpcomingWaveDays);
        // The look-ahead is clamped to KinCalculator.MaxDate so that DailyKin is never asked for a
        // date past it.
        if (upcomingEnd > KinCalculator.MaxDate) { upcomingEnd = KinCalculator.MaxDate; }
        // The wave in effect on from is used as the baseline, so the first event is the first wave
        // change after from, never the wave already running.
        var prevWave = kit.Engine.DailyKin(from, settings.LeapMode).Primary.WavespellNo;
        for (var d = from.AddDays(1); d <= upcomingEnd; d = d.AddDays(1))
        {
            var kin = kit.Engine.DailyKin(d, settings.LeapMode).Primary;
            if (kin.WavespellNo == prevWave) { continue; }
            prevWave = kin.WavespellNo;
            // WavespellNo and SealNo are 1-based, hence the - 1 when indexing the master lists.
            var seal = kit.Master.Seals[kit.Master.Wavespells[kin.WavespellNo - 1].SealNo - 1];
            var level = RationaleLabels.SealLevelRelation(profile.Oracle, seal.No);
            waveEvents.Add(new MayaChangeEvent(
                d,
                d > to ? "今後" : "前回から今日まで",
                RationaleLabels.WavespellLabel(kin.WavespellNo, kit.Master),
                $"波の主題は{seal.Name}（{RationaleLabels.ColorName(seal.Color)}）。出生オラクルとの関係：{RationaleLabels.SealLevelRelationLabel(level, kit.Text)}。"));
        }
        var sinceLastWave = waveEvents.Where(e => e.Date <= to).ToList();
        // Only events up to to count toward the cap. For example, 13 past events give 3 omitted,
        // and the 10 latest are kept. Future events are never trimmed.
        var omittedWaveEvents = Math.Max(0, sinceLastWave.Count - MaxSinceLastWaveEvents);
        if (omittedWaveEvents > 0)
        {
            // The list is re-sorted because concatenating future events before past ones breaks
            // date order.
            waveEvents = waveEvents
                .Where(e => e.Date > to)
                .Concat(sinceLastWave.Skip(omittedWaveEvents))
                .OrderBy(e => e.Date)
                .ToList();
        }

        var upcomingDays = new List<MayaDayEntry>();
        // Days that fail the range check are dropped, so near the end of the range the preview
        // holds fewer than 14 entries.
        for (var i = 0; i < UpcomingDayCount; i++)
        {
            var date = to.AddDays(i);
            if (MayaToolsKit.InRange(date)) { upcomingDays.Add(kit.Day(profile, settings, date)); }
        }

        return new MayaDiffData(
            from,
            to,
            RationaleLabels.Card(profile.Birth.Primary, kit.Master),
            fromState,
            toState,
            fromState.YearKin.KinNumber != toState.YearKin.KinNumber,
            fromState.MonthMainWaveLabel != toState.MonthMainWaveLabel,
            fromState.Day.Kin.KinNumber != toState.Day.Kin.KinNumber,
            yearEvents,
            waveEvents,
            upcomingDays,
            RationaleLabels.LeapModeLabel(settings.LeapMode),
            omittedWaveEvents);
    }

    private static MayaDiffState StateOn(MayaToolsKit kit, MayaProfile p, MayaProfileSettings s, DateOnly date)
    {
        var age = MayaToolsKit.AgeOn(p, s, date);
        var kin = kit.YearKinAt(p, s, age);
        var relation = kit.Text.FindRelation(MayaTextKeys.RelationKey(kit.Resolver.Relation(p.Birth.Primary, kin)))?.Label ?? "関係";
        // The month's main wave is the one covering the most days of the month, with ties going to
        // the earlier start. First() throws if MonthlyWaves returns nothing.
        var wave = kit.Engine.MonthlyWaves(date.Year, date.Month, s.LeapMode).OrderByDescending(w => w.DayCount).ThenBy(w => w.From).First();
        var level = RationaleLabels.SealLevelRelation(p.Oracle, wave.SealNo);
        return new MayaDiffState(
            date,
            age,
            RationaleLabels.Card(kin, kit.Master),
            relation,
            RationaleLabels.WavespellLabel(wave.WavespellNo, kit.Master),
            RationaleLabels.SealLevelRelationLabel(level, kit.Text),
            kit.Day(p, s, date));
    }
}
