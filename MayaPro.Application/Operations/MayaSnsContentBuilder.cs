/*
 * Turns a date or a stored profile into flat records of display strings for social posts: the
 * day's kin card, a birth-seal card and a wave-theme card. Each builder takes the shared default
 * kit, resolves the kin through its engine with the profile's leap mode, then reads seal, tone and
 * wavespell entries from the master tables to format the labels.
 */
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;

namespace MayaPro.Application.Operations;

/// <summary>X投稿素材（当日の一日鑑定カード）の構築（アプリケーション層）。</summary>
public static class MayaSnsContentBuilder
{
    /// <summary>今日のキン＋所属ウェイブスペル内の位置。
    /// <paramref name="date"/>は呼び出し側で解決済みの当日。</summary>
    public static SnsTodayKinCard BuildTodayKin(MayaProfileSettings settings, DateOnly date)
    {
        var kit = MayaToolsKit.Default;
        var daily = kit.Engine.DailyKin(date, settings.LeapMode);
        var card = RationaleLabels.Card(daily.Primary, kit.Master);
        // Seal and tone numbers start at one, hence the minus one when indexing the master tables;
        // a number outside the table range throws.
        var seal = kit.Master.Seals[daily.Primary.SealNo - 1];
        var tone = kit.Master.Tones[daily.Primary.ToneNo - 1];
        // The tone number doubles as the day's position in its wavespell, so tone 5 gives "…の5日目".
        var dayInWavespell = $"{card.WavespellLabel}の{card.ToneNo}日目";
        // When Alternate is set, the note names the kin the other leap mode would give; otherwise
        // the note is an empty string.
        var leapNote = daily.Alternate is { } alt
            ? $"閏日の影響日です。{RationaleLabels.LeapModeLabel(RationaleLabels.OtherLeapMode(settings.LeapMode))}ではキン{alt.Number}"
            : "";
        return new SnsTodayKinCard(
            date,
            MayaToolsKit.Weekday(date),
            card.KinLabel, card.SealName, card.ToneLabel, card.ColorName, card.IsGap,
            seal.Keyword, tone.Keyword, dayInWavespell, leapNote);
    }

    /// <summary>誕生日の紋章カード。</summary>
    public static SnsBirthSealCard BuildBirthSeal(MayaProfile profile)
    {
        var kit = MayaToolsKit.Default;
        var card = RationaleLabels.Card(profile.Birth.Primary, kit.Master);
        // Seal texts come from the profile itself, while colour, tone and kin labels come from the
        // card built from the primary birth kin.
        var seal = profile.Seal;
        return new SnsBirthSealCard(
            seal.Name, seal.Reading, card.ColorName, card.ToneLabel, card.KinLabel,
            seal.Keyword, seal.Nature, seal.Strength, seal.Caution);
    }

    /// <summary>日付の所属波の情報カード。要求日と同じ波の連続範囲を返す。</summary>
    public static SnsWaveThemeCard BuildWaveTheme(MayaProfileSettings settings, DateOnly date)
    {
        var kit = MayaToolsKit.Default;
        var daily = kit.Engine.DailyKin(date, settings.LeapMode);
        var primary = daily.Primary;
        var wavespell = kit.Master.Wavespells[primary.WavespellNo - 1];
        // The theme seal is the wavespell's own seal, not the seal of the requested day.
        var seal = kit.Master.Seals[wavespell.SealNo - 1];
        // 同一ウェイブスペル＆閏方式で前後に連続する実暦日を探って範囲にする。
        var start = date;
        // Walks back one day at a time while the previous day keeps the same wavespell number,
        // recomputing DailyKin at each step and stopping at the calculator's lower bound; a date
        // on tone 5 with no leap day in between moves back four days.
        while (start > KinCalculator.MinDate
               && kit.Engine.DailyKin(start.AddDays(-1), settings.LeapMode).Primary.WavespellNo == primary.WavespellNo)
            start = start.AddDays(-1);
        var end = date;
        // Forward walk mirrors the backward one, so a wave cut by MaxDate shows a shortened
        // period.
        while (end < KinCalculator.MaxDate
               && kit.Engine.DailyKin(end.AddDays(1), settings.LeapMode).Primary.WavespellNo == primary.WavespellNo)
            end = end.AddDays(1);
        var card = RationaleLabels.Card(primary, kit.Master);
        // The period label has month and day only, so a wave crossing New Year reads like
        // 12月28日〜1月9日.
        return new SnsWaveThemeCard(
            RationaleLabels.WavespellLabel(primary.WavespellNo, kit.Master),
            seal.Name, RationaleLabels.ColorName(seal.Color),
            seal.Keyword, seal.Nature,
            $"{start.Month}月{start.Day}日〜{end.Month}月{end.Day}日",
            $"{date.Month}月{date.Day}日は波の{primary.ToneNo}日目（全13日）",
            $"{card.KinLabel}　{card.SealName}・{card.ToneLabel}");
    }
}

/// <summary>X投稿素材：日付の所属波の情報カード。</summary>
public sealed record SnsWaveThemeCard(
    string WaveLabel, string ThemeSealName, string ColorName, string Keyword, string Nature,
    string PeriodLabel, string PositionLabel, string TodayKinLabel);
