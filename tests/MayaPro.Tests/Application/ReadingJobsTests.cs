/*
 * The reading jobs as the program joins them: the composers' CreateDefault instances turn a
 * request into the reading, compatibility and lifetime documents, and the rule-set comparison
 * runs the reading composer once per condition.
 */
using MayaPro.Application.Compatibility;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Rulesets;
using static MayaPro.Tests.Application.AppSamples;

namespace MayaPro.Tests.Application;

/// <summary>
/// Every test builds its composer through CreateDefault, as the program does, and compares the
/// result against fixed expected values for the AppSamples subjects.
/// </summary>
public class ReadingJobsTests
{
    /// <summary>
    /// Reads one subject through a fresh default composer, and the settings choose the rule set, so
    /// the same subject can be read under either leap mode.
    /// </summary>
    private static MayaReadingDocument Read(ReadingSubject subject, DateOnly baseDate, MayaPro.Core.RulesetsContract.MayaProfileSettings settings)
        => MayaReadingComposer.CreateDefault().Compose(new MayaReadingRequest(subject, BaseDate: baseDate, Settings: settings));

    [Fact]
    public void Reading_SampleSubject_IsKin129WithEverySectionAndDeepDives()
    {
        // BaseDate is 2026-05-15 and the 10-24 birthday has not yet come that year, so the age is
        // 2026 − 1992 − 1 = 33.
        var doc = Read(Sample, BaseDate, Jp);

        Assert.Equal((129, "赤い月", 33), (doc.Overview.Birth.KinNumber, doc.Overview.Birth.SealName, doc.Overview.Age));
        Assert.Equal("JP_STANDARD", doc.Subject.ProfileId);
        // The oracle must list exactly these five roles in this order, so a reordering fails the
        // test.
        Assert.Equal(["運命", "ガイド", "類似", "反対", "神秘"], doc.Oracle.Points.Select(p => p.RoleLabel));
        Assert.All(doc.Oracle.Points, p => Assert.NotEmpty(p.ReadingText));
        Assert.Equal(6, doc.Themes.Count);
        Assert.All(doc.Themes, t => Assert.NotEmpty(t.Text));
        Assert.Equal(12, doc.MonthFortune.Months.Count);
        Assert.Equal(31, doc.DayFortune.MonthCalendar.Count);
        Assert.Equal(BaseDate, Assert.Single(doc.DayFortune.MonthCalendar, r => r.IsBaseDate).Date);
        // The life cycle must have 53 rows, and the one row marked current must carry the same age
        // 33 as the overview.
        Assert.Equal(53, doc.LifeCycle.Rows.Count);
        Assert.Equal(33, Assert.Single(doc.LifeCycle.Rows, r => r.IsCurrent).Age);
        Assert.NotEmpty(doc.YearFortune.Headline);
        Assert.NotEmpty(doc.Notes.Disclaimer);
        // The sample birth is not leap-affected, so no leap note is expected.
        Assert.Null(doc.Notes.LeapNote);
        Assert.Contains("KIN129", doc.AiSummary);

        // Distinct keeps the order in which groups first appear, so the deep dives must come
        // grouped in this sequence, with at least one entry in each group.
        Assert.Equal(
            [MayaDeepDiveGroup.Oracle, MayaDeepDiveGroup.Theme, MayaDeepDiveGroup.Foundation,
             MayaDeepDiveGroup.Year, MayaDeepDiveGroup.Month, MayaDeepDiveGroup.Day],
            doc.DeepDives.Select(d => d.Group).Distinct());
        Assert.All(doc.DeepDives, d => Assert.False(string.IsNullOrWhiteSpace(d.Label + d.Body)));
        // Year deep dives are labelled by age, and one of them must start with the current age 33.
        Assert.Contains(doc.DeepDives, d => d.Group == MayaDeepDiveGroup.Year && d.Label.StartsWith("33歳"));
    }

    [Fact]
    public void Reading_LeapDayBirth_ShowsTheOtherModesKin()
    {
        // Both reads use 2000-03-10 as the base date, which falls inside the window where the two
        // leap modes differ.
        var jp = Read(LeapDay, new DateOnly(2000, 3, 10), Jp);
        var ds = Read(LeapDay, new DateOnly(2000, 3, 10), MayaProfilePresets.DreamspellStrict);

        // Each mode's primary kin is the other mode's alternate: the JP reading gives 212 with 211
        // beside it, and Dreamspell gives the reverse.
        Assert.Equal((212, 211), (jp.Overview.Birth.KinNumber, jp.Overview.AlternateBirth!.KinNumber));
        Assert.Equal((211, 212), (ds.Overview.Birth.KinNumber, ds.Overview.AlternateBirth!.KinNumber));
        Assert.True(jp.Overview.IsLeapAffected);
        // The alternate label names the other mode, not the mode in use.
        Assert.Equal("ドリームスペル厳密方式", jp.Overview.AlternateModeLabel);
        Assert.Equal("日本標準方式", ds.Overview.AlternateModeLabel);
        Assert.NotNull(jp.Notes.LeapNote);
        // The base date also lies in the leap window, so the day card carries its alternate.
        Assert.Equal(jp.DayFortune.DayCard.KinNumber, ds.DayFortune.AlternateDayCard!.KinNumber);
        Assert.Contains("閏日の併記", jp.AiSummary);
    }

    [Fact]
    public void Compatibility_OfTwoSubjects()
    {
        var partner = new ReadingSubject("相手 一郎", new DateOnly(1987, 7, 26));
        var doc = MayaCompatibilityComposer.CreateDefault().Compose(new MayaCompatibilityRequest(
            new MayaCompatibilityPerson(Sample, "A"), new MayaCompatibilityPerson(partner), Jp));

        // Person B's card must be kin 34, the same value CalendarCoreTests expects for the
        // 1987-07-26 birth.
        Assert.Equal((129, 34), (doc.PersonA.Card.KinNumber, doc.PersonB.Card.KinNumber));
        Assert.Equal(["総合", "恋愛", "仕事", "友情", "家族"], doc.Scores.Select(s => s.ThemeLabel));
        Assert.All(doc.Scores, s => Assert.NotEmpty(s.Comment));
        // The relation must not fall back to the bare label 関係.
        Assert.NotEqual("関係", doc.RelationLabel);
        Assert.NotEmpty(doc.ColorRelationText);
        // The subject key joins each person as label:name:date, separated by '|'. B was given no
        // label, so '-' stands in that position.
        Assert.StartsWith("A:サンプル 花子:1992-10-24|-:相手 一郎:", doc.Subject.SubjectKey);
        Assert.NotEmpty(doc.DeepDives);
        Assert.All(doc.DeepDives, d => Assert.Equal(MayaDeepDiveGroup.Compat, d.Group));
        Assert.Contains("KIN34", doc.AiSummary);
    }

    [Fact]
    public void Lifetime_Document()
    {
        var reading = Read(Sample, BaseDate, Jp);
        var doc = MayaLifetimeComposer.CreateDefault().Compose(reading, Jp);

        // Rows are read by index here as ages 0, 1, 34 and 52. Ages 0 and 52 both give the birth
        // kin 129.
        Assert.Equal(105, doc.Rows.Count);
        Assert.Equal([129, 234, 59, 129], new[] { 0, 1, 34, 52 }.Select(a => doc.Rows[a].KinNumber));
        Assert.Equal(33, Assert.Single(doc.Rows, r => r.IsCurrent).Age);
        // The eight blocks must share all 105 rows among them, with the last block covering ages
        // 91 to 104.
        Assert.Equal(8, doc.Blocks.Count);
        Assert.Equal(105, doc.Blocks.Sum(b => b.Rows.Count));
        Assert.Equal((91, 104), (doc.Blocks[^1].FromAge, doc.Blocks[^1].ToAge));
        // Same seal, same color, guide and antipode are always listed, with or without ages.
        Assert.Superset(new HashSet<string> { "SameSeal", "SameColor", "Guide", "Antipode" },
            doc.Relations.Select(r => r.RelationKey).ToHashSet());
        Assert.All(doc.Relations, r => Assert.NotEqual("関係", r.Label));
        // Exactly four deep dives must fall in the LifetimeRelation group.
        Assert.Equal(4, doc.DeepDives.Count(d => d.Group == MayaDeepDiveGroup.LifetimeRelation));
        // Blocks are merged by life stage: 1, 2, 3–4, 5, 6–8.
        Assert.Equal(["第1期", "第2期", "第3〜4期", "第5期", "第6〜8期"],
            doc.DeepDives.Where(d => d.Group == MayaDeepDiveGroup.LifetimeStage).Select(d => d.Label.Split('　')[0]));
        // GapAgesLabel joins the gap ages with '・', so its count of non-empty parts must equal the
        // number of gap rows.
        Assert.Equal(doc.Rows.Where(r => r.IsGap).Count(), doc.GapAgesLabel.Split('・', StringSplitOptions.RemoveEmptyEntries).Length);
    }

    [Fact]
    public void RuleSetComparison_RowsPerCondition()
    {
        // 2026-02-28 is Feb 28 of a common year, where the two Feb 29 policies place a Feb 29
        // birthday on different days.
        var entries = MayaRuleSetComparisonBuilder.Build(MayaReadingComposer.CreateDefault(), LeapDay, new DateOnly(2026, 2, 28));

        Assert.Equal(["JP_STANDARD", "DREAMSPELL_STRICT", "JP_STANDARD_FEB29_MAR01", "DREAMSPELL_STRICT_FEB29_MAR01"],
            entries.Select(e => e.RuleSetId));
        // The first entry is the baseline, and the memos of the later entries state how each
        // differs from it.
        Assert.True(entries[0].IsBaseline);
        Assert.Equal("基準", entries[0].DifferenceMemo);
        Assert.Contains("出生キンがキン212→キン211", entries[1].DifferenceMemo);
        // The leap-day subject is already leap-affected under the baseline, so its leap note is
        // filled.
        Assert.StartsWith("閏日の影響あり", entries[0].LeapNote);
        // Under Mar01 the 2026 birthday is March 1, so on Feb 28 the subject is still 25.
        Assert.StartsWith("26歳", entries[0].YearKin);
        Assert.StartsWith("25歳", entries[2].YearKin);
        Assert.Contains("2月29日生まれの平年の誕生日の扱いが異なる", entries[2].DifferenceMemo);
    }
}
