/*
 * Rules the application jobs rest on: the accepted base-date range, how a Feb-29 birthday moves
 * in common years, and the second follow-up event of a gap year.
 */
using FortuneKit.Domain;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.Services;
using MayaPro.Rulesets;
using static MayaPro.Tests.Application.AppSamples;

namespace MayaPro.Tests.Application;

public class ApplicationRuleTests
{
    [Fact]
    public void BaseDate_AcceptedFrom1900To2100()
    {
        var composer = MayaReadingComposer.CreateDefault();
        MayaReadingDocument Read(DateOnly d) => composer.Compose(new MayaReadingRequest(Sample, BaseDate: d, Settings: Jp));

        Assert.Throws<ArgumentOutOfRangeException>(() => Read(new DateOnly(1899, 12, 31)));
        Assert.Throws<ArgumentOutOfRangeException>(() => Read(new DateOnly(2101, 1, 1)));
        // On the last accepted day the month section stops at December 2100.
        Assert.Single(Read(new DateOnly(2100, 12, 31)).MonthFortune.Months);
        // A birth before 1910 is read, marked as outside the lookup table.
        var early = composer.Compose(new MayaReadingRequest(new ReadingSubject("明治", new DateOnly(1905, 5, 5)), BaseDate: BaseDate, Settings: Jp));
        Assert.True(early.Overview.IsOutsideLookupRange);
        Assert.NotNull(early.Notes.OutsideRangeNote);
    }

    [Theory]
    [InlineData(Feb29Policy.Feb28, 2023, 2, 28, 23)]
    [InlineData(Feb29Policy.Mar01, 2023, 2, 28, 22)]
    [InlineData(Feb29Policy.Mar01, 2023, 3, 1, 23)]
    [InlineData(Feb29Policy.Feb28, 2024, 2, 28, 23)]
    public void LeapDayBirthday_MovesByPolicyInCommonYears(Feb29Policy policy, int y, int m, int d, int age)
    {
        var settings = Jp with { Feb29Policy = policy };
        var on = new DateOnly(y, m, d);
        var profile = Profile(LeapDay, settings);
        Assert.Equal(age, MayaToolsKit.AgeOn(profile, settings, on));
        var doc = MayaReadingComposer.CreateDefault().Compose(new MayaReadingRequest(LeapDay, BaseDate: on, Settings: settings));
        Assert.Equal(age, doc.YearFortune.Age);
        Assert.True(doc.YearFortune.PeriodStart <= on && on <= doc.YearFortune.PeriodEnd);
    }

    [Fact]
    public void FollowUp_GapYearAddsASecondEvent()
    {
        // A year kin is the kin of that year's birthday: pick the first October day of 2026 on a black kin.
        var day = Enumerable.Range(2, 30).Select(d => new DateOnly(2026, 10, d))
            .First(d => new MayaEngine().DailyKin(d, LeapMode.JpStandard).Primary.IsGap);
        var birth = new DateOnly(1990, 10, day.Day);
        var events = MayaFollowUpDetector.Detect("c", "顧客", birth, Gender.Female, new DateOnly(2026, 10, 1), 1);
        Assert.Equal([FollowUpKinds.Year, FollowUpKinds.Gap], events.Select(e => e.Kind));
        Assert.All(events, e => Assert.Equal(day, e.Date));
    }
}
