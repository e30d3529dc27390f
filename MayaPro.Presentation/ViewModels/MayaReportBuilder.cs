/*
 * Flattens a reading document into one plain-text narrative by appending fixed bracketed sections
 * to a single StringBuilder. The sections run through the overview, oracle, themes, and the year,
 * month and day fortunes, then the 52-year cycle, classical dates, a summary and usage notes.
 * Deep-dive passages have no section of their own. Each deep-dive group is inserted right after
 * the section it belongs to by filtering the same list, so moving a section means moving its
 * AppendDeepDives call with it.
 */
using System.Text;
using MayaPro.Application.Readings;
using MayaPro.Pdf;

namespace MayaPro.Presentation.ViewModels;

/// <summary>
/// <see cref="MayaReadingDocument"/> から PDF 用の本文（プレーンテキスト）を組み立てる。
/// </summary>
public static class MayaReportBuilder
{
    /// <summary>
    /// Writes only the dives of the given group, in list order, each as a bracketed heading, its
    /// body and a blank line; a group with no dives writes nothing.
    /// </summary>
    private static void AppendDeepDives(StringBuilder sb, IReadOnlyList<MayaDeepDive> deepDives, MayaDeepDiveGroup group)
    {
        foreach (var dive in deepDives.Where(d => d.Group == group))
        {
            sb.AppendLine($"【{MayaPdfContract.DeepHeading(dive)}】");
            sb.AppendLine(dive.Body);
            sb.AppendLine();
        }
    }

    /// <summary>
    /// <see cref="MayaReadingDocument"/> から、鑑定書本文のプレーンテキスト版を組み立てる。
    /// </summary>
    public static string BuildNarrative(MayaReadingDocument doc)
    {
        var sb = new StringBuilder();

        var overview = doc.Overview;
        var birth = overview.Birth;
        sb.AppendLine("【概要の読み】");
        sb.AppendLine($"{doc.Subject.DisplayName} 様の出生キンは{birth.KinLabel}、{birth.SealName}と{birth.ToneLabel}の組み合わせです（色は{birth.ColorName}）。");
        sb.AppendLine($"紋章のキーワードは「{overview.SealKeyword}」。{overview.SealNature}");
        sb.AppendLine(overview.SealPerson);
        sb.AppendLine($"強み: {overview.SealStrength}");
        sb.AppendLine($"気をつけたい点: {overview.SealCaution}");
        sb.AppendLine($"音のキーワードは「{overview.ToneKeyword}」。{overview.ToneNatureText}");
        sb.AppendLine($"{birth.WavespellLabel}の{overview.WavePositionLabel}にあたります。{overview.WavespellText}");
        sb.AppendLine($"{birth.CastleLabel}。{overview.CastleText}");
        sb.AppendLine(overview.ColorText);
        // Optional texts are written only when non-empty, so no stray blank line appears when a
        // field is absent.
        if (!string.IsNullOrEmpty(overview.GapText)) { sb.AppendLine(overview.GapText); }
        sb.AppendLine($"採用した流派: {overview.RulesetDisplayName}（{overview.LeapModeLabel}）。");
        // The alternate kin line needs both conditions: the date must be leap-affected and an
        // alternate card must exist.
        if (overview.IsLeapAffected && overview.AlternateBirth is { } alt)
        {
            sb.AppendLine($"閏日の併記: {overview.AlternateModeLabel}では{alt.KinLabel}（{alt.SealName}・{alt.ToneLabel}）になります。");
        }
        sb.AppendLine();

        sb.AppendLine("【オラクルの読み】");
        sb.AppendLine(doc.Oracle.IntroText);
        foreach (var point in doc.Oracle.Points)
        {
            // The alias is wrapped in full-width parentheses only when present, so points without
            // one show the role label alone.
            var alias = string.IsNullOrEmpty(point.AliasLabel) ? "" : "（" + point.AliasLabel + "）";
            sb.AppendLine($"- {point.RoleLabel}{alias}: {point.Card.KinLabel}　{point.Card.SealName}　{point.Card.ToneLabel}");
            sb.AppendLine($"  {point.ReadingText}");
        }
        sb.AppendLine();

        // Deep-dive groups are spliced between sections in a fixed order: the oracle group after the
        // oracle, then theme and foundation after the themes, then the year, month and day
        // groups after their fortunes.
        AppendDeepDives(sb, doc.DeepDives, MayaDeepDiveGroup.Oracle);

        foreach (var theme in doc.Themes)
        {
            sb.AppendLine($"【テーマ別：{theme.ThemeLabel}】");
            sb.AppendLine(theme.Text);
            sb.AppendLine();
        }

        AppendDeepDives(sb, doc.DeepDives, MayaDeepDiveGroup.Theme);
        AppendDeepDives(sb, doc.DeepDives, MayaDeepDiveGroup.Foundation);

        var year = doc.YearFortune;
        sb.AppendLine("【年運】");
        sb.AppendLine($"{year.Age}歳（{year.PeriodLabel}）の年回りキンは{year.YearCard.KinLabel}、{year.YearCard.SealName}と{year.YearCard.ToneLabel}です。");
        sb.AppendLine($"出生キンとの関係: {year.RelationLabel}。{year.RelationText}");
        sb.AppendLine(year.Headline);
        sb.AppendLine($"{year.PhaseLabel}。{year.ToneYearText}");
        if (!string.IsNullOrEmpty(year.GapText)) { sb.AppendLine(year.GapText); }
        if (!string.IsNullOrEmpty(year.CycleNote)) { sb.AppendLine(year.CycleNote); }
        sb.AppendLine(year.IndexNote);
        sb.AppendLine();

        AppendDeepDives(sb, doc.DeepDives, MayaDeepDiveGroup.Year);

        sb.AppendLine("【月運】");
        sb.AppendLine(doc.MonthFortune.IntroText);
        foreach (var month in doc.MonthFortune.Months)
        {
            sb.AppendLine($"- {month.MonthLabel}: 主波は{month.MainWaveLabel}（{month.MainSealName}・{month.MainColorName}）、出生オラクルとの関係は{month.RelationLabel}。");
            sb.AppendLine($"  {month.Text}");
            if (!string.IsNullOrEmpty(month.GapNote)) { sb.AppendLine($"  {month.GapNote}"); }
        }
        sb.AppendLine();

        AppendDeepDives(sb, doc.DeepDives, MayaDeepDiveGroup.Month);

        var day = doc.DayFortune;
        sb.AppendLine("【日運】");
        sb.AppendLine($"{day.DateLabel}のキンは{day.DayCard.KinLabel}、{day.DayCard.SealName}と{day.DayCard.ToneLabel}です。");
        sb.AppendLine(day.IntroText);
        sb.AppendLine($"出生キンとの関係: {day.RelationLabel}。{day.RelationText}");
        sb.AppendLine($"{day.PhaseLabel}。{day.PhaseText}");
        // The alternate day card is printed whenever it is present; unlike the birth line, no leap
        // flag is checked here.
        if (day.AlternateDayCard is { } altDay)
        {
            sb.AppendLine($"閏日の併記: 他方式では{altDay.KinLabel}（{altDay.SealName}・{altDay.ToneLabel}）です。");
        }
        if (!string.IsNullOrEmpty(day.GapText)) { sb.AppendLine(day.GapText); }
        sb.AppendLine();

        AppendDeepDives(sb, doc.DeepDives, MayaDeepDiveGroup.Day);

        sb.AppendLine("【52年運命周期】");
        sb.AppendLine(doc.LifeCycle.IntroText);
        foreach (var row in doc.LifeCycle.Rows)
        {
            // Each cycle row becomes one line, with the gap and current markers appended only when
            // their flags are set.
            sb.AppendLine($"- {row.Age}歳（{row.Year}年）: {row.KinLabel}　{row.SealName}　{row.ToneLabel}　{row.CastleLabel}{(row.IsGap ? "　黒キン" : "")}{(row.IsCurrent ? "　現在" : "")}");
        }
        sb.AppendLine();

        sb.AppendLine("【古典マヤ暦の日付】");
        sb.AppendLine(doc.Classic.Note);
        sb.AppendLine($"生年月日: {doc.Classic.Birth.DateLabel}　長期暦 {doc.Classic.Birth.LongCount}　ツォルキン {doc.Classic.Birth.Tzolkin}　ハアブ {doc.Classic.Birth.Haab}");
        sb.AppendLine($"基準日: {doc.Classic.BaseDate.DateLabel}　長期暦 {doc.Classic.BaseDate.LongCount}　ツォルキン {doc.Classic.BaseDate.Tzolkin}　ハアブ {doc.Classic.BaseDate.Haab}");
        sb.AppendLine();

        sb.AppendLine("【総合所見】");
        // The summary prefers the theme keyed "overall" and falls back to the first theme; with no
        // themes at all, only the heading and a blank line are written.
        var summary = doc.Themes.FirstOrDefault(t => t.ThemeKey == "overall") ?? doc.Themes.FirstOrDefault();
        if (summary is not null) { sb.AppendLine(summary.Text); }
        sb.AppendLine();

        sb.AppendLine("【ご利用にあたって】");
        // The index note and disclaimer are always written, while the leap and out-of-range notes
        // appear only when non-empty.
        sb.AppendLine(doc.Notes.IndexNote);
        if (!string.IsNullOrEmpty(doc.Notes.LeapNote)) { sb.AppendLine(doc.Notes.LeapNote); }
        if (!string.IsNullOrEmpty(doc.Notes.OutsideRangeNote)) { sb.AppendLine(doc.Notes.OutsideRangeNote); }
        sb.AppendLine(doc.Notes.Disclaimer);

        return sb.ToString();
    }
}
