/*
 * The calendar core as the program joins it: MayaEngine builds a profile from a date and a rule
 * set, the oracle comes from the same calculators, and the embedded master data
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
    public void Oracle_OfKin80()
    {
        var o = new OracleCalculator().For(new KinCalculator().FromNumber(80));
        Assert.Equal((80, 132, 119, 210, 181),
            (o.Destiny.Number, o.Guide.Number, o.Analog.Number, o.Antipode.Number, o.Occult.Number));
    }
}
