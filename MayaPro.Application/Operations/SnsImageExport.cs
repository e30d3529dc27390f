/*
 * Carries the inputs and outputs of an SNS image-card export and the text shown on today-kin and
 * birth-seal cards, and derives the PNG file name from the request's template, date, size and
 * colour theme. The same choices always yield the same name, so a repeated export targets the same
 * path.
 */
using FortuneKit.Application.Operations;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Application.Operations;

public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    MayaProfile ReferenceProfile,
    MayaProfileSettings Settings,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile Profile,
    string OutputDirectory);

public sealed record SnsCardExportResult(
    string OutputPath,
    int Width,
    int Height,
    long FileSizeBytes);

public static class SnsCardFileNaming
{
    // ファイル名規則:
    // sns_[today-kin|birth-seal|wave-theme]_[yyyyMMdd]_[square|portrait]_[white|obsidian|kinari].png
    public static string BuildFileName(
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardSizeKind size,
        SnsCardColorThemeKind colorTheme)
    {
        // Any template other than BirthSeal or WaveTheme, including undefined enum values, falls
        // back to today-kin.
        var templateToken = template switch
        {
            SnsCardTemplateKind.BirthSeal => "birth-seal",
            SnsCardTemplateKind.WaveTheme => "wave-theme",
            _ => "today-kin",
        };

        // Only Portrait gives portrait; every other size becomes square.
        var sizeToken = size == SnsCardSizeKind.Portrait ? "portrait" : "square";
        // Obsidian and Kinari map to their own tokens, and any other theme value falls back to
        // white.
        var colorToken = colorTheme switch
        {
            SnsCardColorThemeKind.Obsidian => "obsidian",
            SnsCardColorThemeKind.Kinari => "kinari",
            _ => "white",
        };

        // The custom format pads month and day to two digits, so the date part is always eight
        // digits long and names sort by date.
        var dateToken = date.ToString("yyyyMMdd");
        return $"sns_{templateToken}_{dateToken}_{sizeToken}_{colorToken}.png";
    }
}

public sealed record SnsTodayKinCard(
    DateOnly Date,
    string Weekday,
    string KinLabel,
    string SealName,
    string ToneLabel,
    string ColorName,
    bool IsGap,
    string SealKeyword,
    string ToneKeyword,
    string WaveLine,
    string LeapNote);

public sealed record SnsBirthSealCard(
    string SealName,
    string SealReading,
    string ColorName,
    string ToneLabel,
    string KinLabel,
    string Keyword,
    string Nature,
    string Strength,
    string Caution);
