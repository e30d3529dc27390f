/*
 * Checks the summary reading-report PDF exporter on the sample reading. Trial pages must differ
 * from licensed ones, a blank customer name must be refused before any file is written, and
 * characters Windows refuses in file names must be replaced.
 */
using FortuneKit.Application.Operations;
using MayaPro.Pdf;
using static MayaPro.Tests.Pdf.PdfTestInput;

namespace MayaPro.Tests.Pdf;

/// <summary>鑑定書 PDF の体験版の透かし、顧客名の検査とファイル名。</summary>
public class ReadingReportPdfTests
{
    private static ReportExportRequest Request(string dir, bool trial = false)
    {
        var doc = Reading();
        // Builds a Summary request from the sample reading with the four sample figures; tests
        // then change single fields with a with expression.
        return MayaPdfRequestFactory.FromReading(doc, doc.Subject.SubjectKey, ReportExportKind.Summary, dir, Svgs, trial, Practitioner);
    }

    [Fact]
    public async Task Trial_request_pages_differ_from_licensed_ones_by_watermark_and_title_prefix()
    {
        var exporter = new MayaPdfReportExporter();
        var licensed = await exporter.RenderPagesAsync(Request(Dir()));
        var trial = await exporter.RenderPagesAsync(Request(Dir(), trial: true));

        Assert.Equal(licensed.Count, trial.Count);
        // The check runs on every page index, so the trial marking must reach each page, not only
        // the first.
        Assert.All(Enumerable.Range(0, trial.Count), i => Assert.NotEqual(licensed[i], trial[i]));
    }

    [Fact]
    public async Task Missing_customer_name_is_refused_before_anything_is_written()
    {
        var dir = Dir();
        // A name made only of whitespace counts as missing.
        var request = Request(dir) with { CustomerName = " " };
        await Assert.ThrowsAsync<ArgumentException>(() => new MayaPdfReportExporter().ExportAsync(request));
        Assert.Empty(Directory.GetFiles(dir));
    }

    [Fact]
    public async Task Characters_windows_refuses_in_the_customer_name_are_replaced_in_the_file_name()
    {
        var dir = Dir();
        var result = await new MayaPdfReportExporter().ExportAsync(Request(dir) with { CustomerName = "山田/花子:a*b?" });
        // The name holds four characters Windows refuses, and each becomes an underscore; one more
        // underscore then separates the name from the title and summary labels.
        Assert.StartsWith("山田_花子_a_b__マヤ暦鑑定_要約_", Path.GetFileName(result.OutputPath));
        // Exactly one file may exist in the folder, and it must be the path the result reports.
        Assert.Equal(result.OutputPath, Assert.Single(Directory.GetFiles(dir)));
    }
}
