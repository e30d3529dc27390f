/*
 * Gathers the facts for the day-fortune screen from a profile, its settings and a date. Build
 * works in order: age first, because the year's kin is looked up by age; then the relation between
 * the birth kin and that year kin; then the month's dominant wavespell and its relation to the
 * oracle; finally the day's entry and the display labels, all put into one immutable record.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Application.Operations;

/// <summary>
/// 今日の運勢画面（ホーム・サイクル画面）の表示に必要な事実をまとめた不変のスナップショット。
/// </summary>
/// <param name="AsOf">基準日</param>
/// <param name="Age">基準日時点の年齢</param>
/// <param name="Today">基準日の日めくりエントリー</param>
/// <param name="YearKin">その年の年回りキン（名前・紋章記号を含む）</param>
/// <param name="YearRelationLabel">出生キンとの関係ラベル</param>
/// <param name="MonthLabel">基準日が含まれる太陽暦月ラベル（例: 2026年5月）</param>
/// <param name="MonthMainWaveLabel">その月の支配的ウェイブスペルのラベル</param>
/// <param name="MonthMainRelationLabel">その月の支配的ウェイブスペルの関係ラベル</param>
public sealed record MayaCockpitSnapshot(
    DateOnly AsOf,
    int Age,
    MayaDayEntry Today,
    MayaKinCard YearKin,
    string YearRelationLabel,
    string MonthLabel,
    string MonthMainWaveLabel,
    string MonthMainRelationLabel);

/// <summary>
/// プロフィールと基準日から <see cref="MayaCockpitSnapshot"/> を組み立てる。
/// </summary>
public static class MayaCockpitSnapshotBuilder
{
    /// <summary>指定日付の画面表示用スナップショットを組み立てる。</summary>
    public static MayaCockpitSnapshot Build(MayaProfile profile, MayaProfileSettings settings, DateOnly asOf)
    {
        var tools = MayaToolsKit.Default;
        var age = MayaToolsKit.AgeOn(profile, settings, asOf);
        var yearKin = tools.YearKinAt(profile, settings, age);
        // If no relation text is found for the key, the generic label 関係 is shown instead of null.
        var yearRelationLabel = tools.Text.FindRelation(MayaTextKeys.RelationKey(tools.Resolver.Relation(profile.Birth.Primary, yearKin)))?.Label ?? "関係";

        // 月運: 基準日の月で日数の最も多いウェイブスペル（同数なら早い方）を支配的とみなし、
        // その SealNo とオラクルとの関係（SealLevelRelation）を段階ラベルにする。
        var waves = tools.Engine.MonthlyWaves(asOf.Year, asOf.Month, settings.LeapMode);
        // For waves of 16, 14 and 16 days, the two 16-day waves lead and the one with the earlier
        // From wins; First throws if the month yields no waves.
        var mainWave = waves
            .OrderByDescending(w => w.DayCount)
            .ThenBy(w => w.From)
            .First();
        var mainRelation = RationaleLabels.SealLevelRelation(profile.Oracle, mainWave.SealNo);

        return new MayaCockpitSnapshot(
            AsOf: asOf,
            Age: age,
            Today: tools.Day(profile, settings, asOf),
            YearKin: RationaleLabels.Card(yearKin, tools.Master),
            YearRelationLabel: yearRelationLabel,
            MonthLabel: $"{asOf.Year}年{asOf.Month}月",
            MonthMainWaveLabel: RationaleLabels.WavespellLabel(mainWave.WavespellNo, tools.Master),
            MonthMainRelationLabel: RationaleLabels.SealLevelRelationLabel(mainRelation, tools.Text));
    }
}
