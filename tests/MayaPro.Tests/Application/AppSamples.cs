/*
 * Inputs shared by the application-layer tests: the CLI's sample subject, a leap-day subject and a
 * fixed base date. Premium texts are switched on as the premium edition does at start-up.
 */
using FortuneKit.Domain;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Rulesets;
using MayaPro.Text.Library;

namespace MayaPro.Tests.Application;

internal static class AppSamples
{
    public static readonly ReadingSubject Sample = new("サンプル 花子", new DateOnly(1992, 10, 24), Gender.Female);
    public static readonly ReadingSubject LeapDay = new("閏日 太郎", new DateOnly(2000, 2, 29), Gender.Male);
    public static readonly DateOnly BaseDate = new(2026, 5, 15);

    public static MayaProfileSettings Jp => MayaProfilePresets.JpStandard;

    static AppSamples() => PremiumReadingLibrary.Enabled = true;

    public static MayaProfile Profile(ReadingSubject subject, MayaProfileSettings? settings = null)
        => new MayaEngine().BuildProfile(new MayaProfileRequest(subject, settings ?? Jp));
}
