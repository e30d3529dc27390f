using FortuneKit.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Pdf;
using static MayaPro.Tests.Pdf.PdfTestInput;

namespace MayaPro.Tests.Pdf;

/// <summary>鑑定書 PDF（標準・要約・52年周期・一生・相性）とページ画像プレビュー。</summary>
public class ReadingReportPdfTests
{
    private static ReportExportRequest Request(string kind, string dir, bool trial = false)
    {
        var doc = Reading();
        var key = doc.Subject.SubjectKey;
        return kind switch
        {
            "lifetime" => MayaPdfRequestFactory.FromLifetime(doc, MayaLifetimeComposer.CreateDefault().Compose(doc, Settings), key, dir, Svgs, trial, Practitioner),
            "compatibility" => Compat(dir, trial),
            _ => MayaPdfRequestFactory.FromReading(doc, key, Enum.Parse<ReportExportKind>(kind), dir, Svgs, trial, Practitioner),
        };
    }

    private static ReportExportRequest Compat(string dir, bool trial)
    {
        var doc = Compatibility();
        return MayaPdfRequestFactory.FromCompatibility(doc, doc.Subject.SubjectKey, dir, Svgs, trial, Practitioner);
    }

    [Theory]
    [InlineData("Standard", "標準鑑定書", 12)]
    [InlineData("Summary", "要約鑑定書", 4)]
    [InlineData("LifeCycle", "52年運命周期鑑定書", 4)]
    [InlineData("lifetime", "一生鑑定書", 8)]
    [InlineData("compatibility", "相性鑑定書", 4)]
    public async Task Each_report_kind_writes_a_multi_page_pdf_and_its_previews(string kind, string label, int minPages)
    {
        var dir = Dir();
        var exporter = new MayaPdfReportExporter();
        var result = await exporter.ExportAsync(Request(kind, dir));

        Assert.Equal($"{label}（PDF）を作成しました。", result.Message);
        Assert.StartsWith(dir, result.OutputPath);
        var pages = AssertPdf(result.OutputPath, result.BytesWritten, minPages);

        var previews = await exporter.RenderPagesAsync(Request(kind, dir));
        Assert.Equal(pages, previews.Count);
        Assert.All(previews, png => Assert.Equal(0x89, png[0]));
    }

    [Fact]
    public async Task Trial_request_pages_differ_from_licensed_ones_by_watermark_and_title_prefix()
    {
        var exporter = new MayaPdfReportExporter();
        var licensed = await exporter.RenderPagesAsync(Request("Summary", Dir()));
        var trial = await exporter.RenderPagesAsync(Request("Summary", Dir(), trial: true));

        Assert.Equal(licensed.Count, trial.Count);
        Assert.All(Enumerable.Range(0, trial.Count), i => Assert.NotEqual(licensed[i], trial[i]));
    }

    [Fact]
    public async Task Missing_customer_name_is_refused_before_anything_is_written()
    {
        var dir = Dir();
        var request = Request("Summary", dir) with { CustomerName = " " };
        await Assert.ThrowsAsync<ArgumentException>(() => new MayaPdfReportExporter().ExportAsync(request));
        Assert.Empty(Directory.GetFiles(dir));
    }
}
