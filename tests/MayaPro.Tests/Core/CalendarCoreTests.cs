/*
 * The calendar core as the program joins it: MayaEngine builds a profile from a date and a rule
 * set, the oracle and life cycle come from the same calculators, and the embedded master data
 * loads and passes its own validation. Expected values are the app's self-test golden values.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Rulesets;

namespace MayaPro.Tests.Core;

public class CalendarCoreTests
{
    private static readonly MayaEngine Engine = new();

    private static MayaProfile Profile(int y, int m, int d, MayaProfileSettings settings)
        => Engine.BuildProfile(new MayaProfileRequest(new ReadingSubject("検証", new DateOnly(y, m, d)), settings));

    [Fact]
    public void MasterData_LoadsAndValidates()
    {
        var master = MayaMasterProvider.Default;
        Assert.Empty(MayaMasterProvider.Validate(master));
        Assert.Equal(156, master.LookupTable.Count);
        // The lookup table follows the 早見表 convention: KIN = value + day of month.
        var calc = new KinCalculator(master);
        Assert.Equal(calc.Resolve(new DateOnly(1992, 10, 24), LeapMode.JpStandard).Primary.Number,
            master.LookupTable[1992][9] + 24);
    }

    [Fact]
    public void BirthKin_GoldenDatesAndMasterRows()
    {
        var p = Profile(1992, 10, 24, MayaProfilePresets.JpStandard);
        Assert.Equal(129, p.Birth.Primary.Number);
        Assert.Null(p.Birth.Alternate);
        Assert.Equal(("赤い月", Color.Red, "水晶", "結"), (p.Seal.Name, p.Seal.Color, p.Tone.Name, p.Tone.Phase));
        Assert.Equal(("青", 10, 18), (p.Castle.Color, p.Wavespell.No, p.Wavespell.SealNo));
        Assert.Equal(34, Profile(1987, 7, 26, MayaProfilePresets.JpStandard).Birth.Primary.Number);
        Assert.Equal(207, Profile(2012, 12, 21, MayaProfilePresets.JpStandard).Birth.Primary.Number);
    }

    [Fact]
    public void LeapWindow_DependsOnRuleSet()
    {
        var jp = Profile(2000, 2, 29, MayaProfilePresets.JpStandard).Birth;
        Assert.Equal((212, 211, true), (jp.Primary.Number, jp.Alternate?.Number, jp.IsLeapAffected));
        var strict = Profile(2000, 2, 29, MayaProfilePresets.DreamspellStrict).Birth;
        Assert.Equal((211, 212), (strict.Primary.Number, strict.Alternate?.Number));
        Assert.Equal(213, Profile(2000, 3, 1, MayaProfilePresets.JpStandard).Birth.Primary.Number);
        Assert.Equal(212, Profile(2000, 3, 1, MayaProfilePresets.DreamspellStrict).Birth.Primary.Number);
    }

    [Fact]
    public void Oracle_OfKin80()
    {
        var o = new OracleCalculator().For(new KinCalculator().FromNumber(80));
        Assert.Equal((80, 132, 119, 210, 181),
            (o.Destiny.Number, o.Guide.Number, o.Analog.Number, o.Antipode.Number, o.Occult.Number));
    }

    [Fact]
    public void LifeCycle_From1992Birth()
    {
        var rows = Profile(1992, 10, 24, MayaProfilePresets.JpStandard).LifeCycle;
        Assert.Equal(53, rows.Count);
        int At(int age) => rows.Single(r => r.Age == age).Kin.Number;
        Assert.Equal((129, 234, 59, 129), (At(0), At(1), At(34), At(52)));
        Assert.Equal(1992 + 34, rows.Single(r => r.Age == 34).Year);
    }

    [Fact]
    public void ClassicConverter_LongCountEnd()
        => Assert.Equal("13.0.0.0.0", new ClassicMayaConverter().Convert(new DateOnly(2012, 12, 21)).LongCount.ToString());

    [Fact]
    public void Resolve_AcceptsOnly1900To2100()
    {
        var calc = new KinCalculator();
        Assert.NotNull(calc.Resolve(KinCalculator.MinDate, LeapMode.JpStandard));
        Assert.True(calc.Resolve(KinCalculator.MaxDate, LeapMode.JpStandard).IsOutsideLookupRange);
        Assert.False(calc.Resolve(new DateOnly(2065, 12, 31), LeapMode.JpStandard).IsOutsideLookupRange);
        var ex = Assert.Throws<ArgumentOutOfRangeException>(() => calc.Resolve(new DateOnly(1899, 12, 31), LeapMode.JpStandard));
        Assert.Contains("1900-01-01〜2100-12-31", ex.Message);
        Assert.Throws<ArgumentOutOfRangeException>(() => Engine.DailyKin(new DateOnly(2101, 1, 1)));
    }
}
