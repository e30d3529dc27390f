/*
 * Shared inputs for the PDF tests: two sample subjects, a practitioner profile and four small SVG
 * figures. Helpers build a profile, a reading document and a compatibility document from the
 * default composers with the JpStandard settings and a fixed base date. Dir gives each test its
 * own empty output folder, and AssertPdf checks what an exporter reports against the file it
 * wrote.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using MayaPro.Application.Compatibility;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Pdf;
using MayaPro.Rulesets;

namespace MayaPro.Tests.Pdf;

/// <summary>PDF 出力テストの入力（サンプルの対象者・鑑定文書・図版）と出力先。</summary>
internal static class PdfTestInput
{
    public static readonly DateOnly BaseDate = new(2026, 3, 15);
    public static readonly MayaProfileSettings Settings = MayaProfilePresets.JpStandard;
    public static readonly ReadingSubject Hanako = new("サンプル 花子", new DateOnly(1992, 10, 24), Gender.Female);
    /// <summary>
    /// Gives the second subject a 29 February birth date.
    /// </summary>
    public static readonly ReadingSubject Taro = new("サンプル 太郎", new DateOnly(2000, 2, 29), Gender.Male);

    public static readonly PractitionerProfile Practitioner = new(
        "マヤ暦サロン テスト", "東京都", "090-0000-0000", "#7A3B2E", "暦", "本書は鑑定資料です。");

    /// <summary>4 枠の図版（盤・オラクル・52年・相性）に使う小さな SVG。</summary>
    public static readonly IReadOnlyList<string> Svgs = Enumerable.Range(0, 4).Select(i =>
        $"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 200 120' font-family='sans-serif'><rect x='0' y='0' width='200' height='120' fill='#F4EFE4' stroke='#1F2A44'/>" +
        $"<circle cx='60' cy='60' r='{20 + i * 5}' fill='#7A3B2E'/><line x1='100' y1='20' x2='190' y2='100' stroke='#1F2A44' stroke-width='2'/>" +
        $"<text x='140' y='65' font-size='14' text-anchor='middle' font-weight='bold'>図{i}　キン</text></svg>").ToList();

    /// <summary>
    /// Without an argument, the profile is built for the first sample subject.
    /// </summary>
    public static MayaProfile Profile(ReadingSubject? subject = null) =>
        new MayaEngine().BuildProfile(new MayaProfileRequest(subject ?? Hanako, Settings));

    /// <summary>
    /// The fixed BaseDate keeps the date-dependent parts of the reading the same on every run.
    /// </summary>
    public static MayaReadingDocument Reading() =>
        MayaReadingComposer.CreateDefault().Compose(new MayaReadingRequest(Hanako, BaseDate: BaseDate, Settings: Settings));

    public static MayaCompatibilityDocument Compatibility() =>
        MayaCompatibilityComposer.CreateDefault().Compose(new MayaCompatibilityRequest(new(Hanako), new(Taro), Settings));

    /// <summary>テストごとの空の出力先。</summary>
    public static string Dir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "mayapro-pdf-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>書き出されたファイルが PDF で、そのページ数が min 以上であることを確かめてページ数を返す。</summary>
    public static int AssertPdf(string path, long bytes, int min)
    {
        Assert.True(File.Exists(path), path);
        // The byte count the exporter returned must equal the file's length on disk.
        Assert.Equal(new FileInfo(path).Length, bytes);
        // Every PDF file begins with the ASCII header "%PDF", so the first four bytes are compared
        // with it.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 4));
        // The page count is read back from the written file, and the caller compares it with the
        // count the exporter reported.
        var pages = PdfPageCounter.Count(path);
        Assert.True(pages >= min, $"{Path.GetFileName(path)}: {pages} pages");
        return pages;
    }
}
