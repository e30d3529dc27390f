/*
 * The content builders behind the export modes, each called as its mode calls it: the calendar,
 * date selection, planner, repeat-customer difference, monthly report, family matrix, follow-up,
 * mail templates, SNS cards and the batch plan.
 */
using FortuneKit.Domain;
using MayaPro.Application.Maya;
using MayaPro.Application.Operations;
using MayaPro.Core.Domain;
using static MayaPro.Tests.Application.AppSamples;

namespace MayaPro.Tests.Application;

/// <summary>
/// Each test calls a builder the way its export mode would, on the shared AppSamples subjects and
/// dates.
/// </summary>
public class ToolBuilderJobsTests
{
    [Fact]
    public void Calendar_YearWithAlternateKinDays()
    {
        // 2000 is a leap year, so the calendar holds 366 days, while its kin table lists 260 rows.
        var leapYear = MayaCalendarBuilder.Build(Profile(Sample), Jp, 2000);
        Assert.Equal(366, leapYear.Days.Count);
        Assert.Equal(260, leapYear.KinRows.Count);
        Assert.NotEmpty(leapYear.OracleDays);
        // Feb 29 to Mar 31: the two leap modes give kins one apart.
        Assert.Equal(32, leapYear.AffectedDays.Count);
        // The window holds 1 + 31 = 32 days, and these two dates are its first and last day.
        Assert.Equal((new DateOnly(2000, 2, 29), new DateOnly(2000, 3, 31)), (leapYear.AffectedDays[0].Date, leapYear.AffectedDays[^1].Date));
        // OtherKin % 260 + 1 steps one kin forward and wraps 260 to 1, so an alternate of 260
        // pairs with an adopted kin of 1.
        Assert.All(leapYear.AffectedDays, d => Assert.Equal(d.OtherKin % 260 + 1, d.AdoptedKin));

        var plainYear = MayaCalendarBuilder.Build(Profile(Sample), Jp, 2026);
        Assert.Equal(365, plainYear.Days.Count);
        // 2026 has no Feb 29, so no day is marked.
        Assert.Empty(plainYear.AffectedDays);
    }

    [Fact]
    public void Takujitsu_GroupsTheDaysAhead()
    {
        // A 90-day range ends 89 days after the base date, because the base date counts as the
        // first day.
        var data = MayaTakujitsuBuilder.Build(Profile(Sample), Jp, BaseDate, 90);
        Assert.Equal((BaseDate.AddDays(89), 90), (data.To, data.Days));
        Assert.NotEmpty(data.Related);
        Assert.All(data.Related, d => Assert.NotEqual("", d.OracleRole));
        // Days in the same-colour-or-wave group must not be oracle days here, so no day is listed
        // in both groups.
        Assert.All(data.SameColorOrWave, d => Assert.False(d.IsOracleDay));
        // A request for 1000 days is cut down to 366.
        Assert.Equal(366, MayaTakujitsuBuilder.Build(Profile(Sample), Jp, BaseDate, 1000).Days);
    }

    [Fact]
    public void Techo_TwelveMonthsAndTheYearKin()
    {
        var data = MayaTechoBuilder.Build(Profile(Sample), Jp, 2026);
        // The age 34 and the year kin 59 match the lifetime table's row for age 34 in
        // ReadingJobsTests.
        Assert.Equal(34, data.Age);
        Assert.Equal(new DateOnly(2026, 10, 24), data.Birthday);
        Assert.Equal(59, data.YearKin?.KinNumber);
        Assert.Equal(20, data.WaveRows.Count);
        Assert.Equal(12, data.Months.Count);
        // The day lists of the twelve months must together cover the 365 days of 2026.
        Assert.Equal(365, data.Months.Sum(m => m.Days.Count));
        Assert.All(data.Months, m => Assert.NotEmpty(m.Waves));
    }

    [Fact]
    public void Diff_EventsBetweenTwoReadings()
    {
        var from = new DateOnly(2025, 5, 1);
        // Compares the reading at 2025-05-01 with the reading at BaseDate.
        var data = MayaDiffBuilder.Build(Profile(Sample), Jp, BaseDate, from);
        Assert.Equal((from, BaseDate), (data.From, data.To));
        // Birthday 2025-10-24 lies between the two dates, and 2026-10-24 lies after BaseDate. That
        // position decides each event's category.
        Assert.Equal(
            [(new DateOnly(2025, 10, 24), "前回から今日まで"), (new DateOnly(2026, 10, 24), "今後の誕生日")],
            data.YearEvents.Select(e => (e.Date, e.Category)));
        Assert.True(data.YearChanged);
        Assert.NotEmpty(data.WaveEvents);
        // Wave events up to BaseDate are capped at MaxSinceLastWaveEvents. This year-long span has
        // more than the cap, so OmittedWaveEvents must be positive.
        Assert.True(data.WaveEvents.Count(e => e.Date <= BaseDate) <= MayaDiffBuilder.MaxSinceLastWaveEvents);
        Assert.True(data.OmittedWaveEvents > 0);
        Assert.Equal(14, data.UpcomingDays.Count);
    }

    [Fact]
    public void Monthly_TwelveMonthsWithLibraryTexts()
    {
        // Every wave of every month must carry a library text, and AppSamples turns the premium
        // texts on for this.
        var data = MayaMonthlyDeepBuilder.Build(Profile(Sample), Jp, 2026);
        Assert.Equal(34, data.Age);
        Assert.Equal(12, data.Months.Count);
        Assert.All(data.Months.SelectMany(m => m.Waves), w => Assert.NotNull(w.LibraryBody));
        Assert.Contains("ガイド＝キン", data.OracleLine);
    }

    [Fact]
    public void FamilyMatrix_PairsAndTimeline()
    {
        var members = new[] { Sample, LeapDay, new ReadingSubject("家族 三郎", new DateOnly(1960, 1, 1)) }
            .Select(s => new FamilyMatrixMember(s.DisplayName, Profile(s))).ToList();
        var pairs = MayaFamilyMatrixBuilder.BuildPairs(members);
        // Each unordered pair of indexes appears once, in ascending order, so three members give
        // three pairs.
        Assert.Equal([(0, 1), (0, 2), (1, 2)], pairs.Select(p => (p.IndexA, p.IndexB)));
        Assert.All(pairs, p => Assert.NotEqual("関係", p.RelationLabel));

        var rows = MayaFamilyMatrixBuilder.BuildTimeline(members, Jp, 1995);
        // Each row has 12 cells, one per year starting at 1995, so the sixth cell is the year
        // 2000.
        Assert.All(rows, r => Assert.Equal(12, r.Cells.Count));
        // Born in 2000: no age or kin before that year.
        Assert.Equal([null, null, null, null, null, 0], rows[1].Cells.Take(6).Select(c => c.Age));
    }

    [Fact]
    public void FollowUp_DetectsTheComingBirthdays()
    {
        var today = new DateOnly(2026, 10, 1);
        // Starting from 2026-10-01, only c1's October 24 birthday yields an event, and c2's March
        // 1 birthday yields none.
        var events = MayaFollowUpDetector.DetectAll(
        [
            ("c1", "サンプル 花子", Sample.BirthDate, Gender.Female),
            ("c2", "来年 次郎", new DateOnly(1980, 3, 1), Gender.Male),
        ], today, 1);
        var e = Assert.Single(events);
        Assert.Equal(("c1", new DateOnly(2026, 10, 24), FollowUpKinds.Year), (e.CustomerId, e.Date, e.Kind));
        Assert.StartsWith("34歳の年回りキン", e.Title);
    }

    [Fact]
    public void MailTemplates_SavedOrDefault()
    {
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            // The path lies in a folder that does not exist yet, so Save has to create it for the
            // reload to succeed.
            var path = Path.Combine(dir.FullName, "sub", "mail-templates.json");
            var store = new JsonMailTemplateStore(path);
            // With no file present, Load returns the Default instance itself.
            Assert.Same(MailTemplateSet.Default, store.Load());
            var saved = MailTemplateSet.Default with { Closing = "{customerName} 様、ありがとうございました。" };
            store.Save(saved);
            // A second store on the same path reads back a value equal to the one saved.
            Assert.Equal(saved, new JsonMailTemplateStore(path).Load());
            File.WriteAllText(path, "{ broken");
            // Unreadable JSON also falls back to the Default instance instead of throwing.
            Assert.Same(MailTemplateSet.Default, store.Load());
        }
        finally { dir.Delete(true); }
    }

    [Fact]
    public void Sns_CardsForADate()
    {
        // 2000-03-01 lies in the leap window. The JP mode gives kin 213, and the note names 212,
        // the other mode's kin.
        var today = MayaSnsContentBuilder.BuildTodayKin(Jp, new DateOnly(2000, 3, 1));
        Assert.Equal("キン213", today.KinLabel);
        Assert.Contains("キン212", today.LeapNote);
        // BaseDate lies outside the window, so the note is the empty string.
        Assert.Equal("", MayaSnsContentBuilder.BuildTodayKin(Jp, BaseDate).LeapNote);

        var seal = MayaSnsContentBuilder.BuildBirthSeal(Profile(Sample));
        Assert.Equal(("赤い月", "キン129"), (seal.SealName, seal.KinLabel));

        var wave = MayaSnsContentBuilder.BuildWaveTheme(Jp, BaseDate);
        Assert.Matches(@"^\d+月\d+日〜\d+月\d+日$", wave.PeriodLabel);
        // The file name joins the template, the date as yyyyMMdd, the size and the colour theme,
        // all in lower case.
        Assert.Equal("sns_wave-theme_20260515_portrait_kinari.png",
            SnsCardFileNaming.BuildFileName(SnsCardTemplateKind.WaveTheme, BaseDate, SnsCardSizeKind.Portrait, SnsCardColorThemeKind.Kinari));
    }

    [Fact]
    public void Batch_KindsAndTargets()
    {
        // Parse ignores case and unknown names, drops repeats and keeps the order in which names
        // first appear.
        Assert.Equal([PremiumBatchKind.Techo, PremiumBatchKind.Monthly], PremiumBatchKinds.Parse("techo, Monthly,x,techo"));
        // A null input yields every kind, in enum order.
        Assert.Equal(Enum.GetValues<PremiumBatchKind>(), PremiumBatchKinds.Parse(null));

        // Only the listed IDs are considered. c1 was not asked for, c2 with its 1850 birth is
        // skipped and reported by name, and c3 is kept.
        var selection = PremiumBatchPlanner.SelectTargets(
        [
            ("c1", "一", new DateOnly(1990, 1, 1), Gender.Male),
            ("c2", "二", new DateOnly(1850, 1, 1), Gender.Female),
            ("c3", "三", new DateOnly(1991, 1, 1), Gender.Unknown),
        ], ["c2", "c3"]);
        Assert.Equal(["c3"], selection.Targets.Select(t => t.CustomerId));
        Assert.Equal(["二"], selection.SkippedNames);
    }
}
