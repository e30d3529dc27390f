/*
 * Produces a sample report request. It composes a reading or compatibility document for fixed
 * sample subjects under the default ruleset, then hands it to the request factory with four empty
 * chart slots.
 */
using MayaPro.Application.Compatibility;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Rulesets;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;

namespace MayaPro.Pdf;

/// <summary>
/// マヤ鑑定書 PDF のサンプル要求を組み立てる。
/// </summary>
internal static class MayaPdfSamples
{
    private static readonly DateOnly BaseDate = new(2026, 10, 19);

    public static ReportExportRequest BuildSampleRequest(string kind,
        string? outputDirectory = null, bool isTrial = false)
    {
        // When no directory is given, output goes to a fixed subfolder of the system temp
        // directory.
        var outputDir = outputDirectory
            ?? Path.Combine(Path.GetTempPath(), "MayaProSamplePdf");
        List<string> svgs = ["", "", "", ""];
        var ruleset = MayaProfilePresets.Default;

        var subject = new ReadingSubject("サンプル花子", new DateOnly(1990, 1, 1), Gender.Female);
        var partner = new ReadingSubject("サンプル太郎", new DateOnly(1988, 2, 2), Gender.Male);

        // Matched case-insensitively; compatibility returns early through its own factory method.
        if (string.Equals(kind, "compatibility", StringComparison.OrdinalIgnoreCase))
        {
            var compat = MayaCompatibilityComposer.CreateDefault().Compose(new MayaCompatibilityRequest(
                new MayaCompatibilityPerson(subject, "SAMPLE-A"),
                new MayaCompatibilityPerson(partner, "SAMPLE-B"),
                ruleset));
            // The expected key is read from the composed document itself, so the subject check
            // cannot fail here.
            return MayaPdfRequestFactory.FromCompatibility(compat, compat.Subject.SubjectKey,
                outputDir, svgs, isTrial);
        }

        var doc = MayaReadingComposer.CreateDefault().Compose(new MayaReadingRequest(
            subject, "SAMPLE-A", BaseDate, ruleset));
        // Matching is on the lower-cased kind: "summary" and "lifecycle" map to their kinds and
        // any other string maps to Standard. The lifecycle case still goes through FromReading,
        // not FromLifetime.
        var reportKind = kind.ToLowerInvariant() switch
        {
            "summary" => FortuneKit.Application.Operations.ReportExportKind.Summary,
            "lifecycle" => FortuneKit.Application.Operations.ReportExportKind.Lifetime,
            _ => FortuneKit.Application.Operations.ReportExportKind.Standard,
        };
        return MayaPdfRequestFactory.FromReading(doc, doc.Subject.SubjectKey, reportKind,
            outputDir, svgs, isTrial);
    }
}
