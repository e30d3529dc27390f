/*
 * Covers the text exporter in its plain-text and RTF formats, fed with the reading text and
 * summary lines taken from a Preview PDF request. Also covers the ICS exporter, which writes the
 * appointments inside a date window as calendar events.
 */
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using MayaPro.Application.Operations;
using MayaPro.Pdf;
using static MayaPro.Tests.Pdf.PdfTestInput;

namespace MayaPro.Tests.Pdf;

/// <summary>鑑定文のテキスト / RTF 書き出しと、予約の ICS 書き出し。</summary>
public class TextAndIcsExportTests
{
    private static TextReportExportRequest TextRequest(TextReportFormat format, string dir)
    {
        var doc = Reading();
        // The PDF request is used only to get the reading text and summary lines in the form the
        // exporters share.
        var pdf = MayaPdfRequestFactory.FromReading(doc, doc.Subject.SubjectKey, ReportExportKind.Preview, dir);
        return new TextReportExportRequest(doc.Subject.DisplayName, "マヤ暦鑑定", "日本標準方式", pdf.ReadingText, pdf.SummaryLines, dir, format, Practitioner);
    }

    [Fact]
    public void Plain_text_export_writes_the_summary_rows_and_every_reading_section()
    {
        var request = TextRequest(TextReportFormat.Txt, Dir());
        var r = new TextReportExporter().Export(request);

        Assert.Equal("整形テキスト（.txt）を作成しました。", r.Message);
        Assert.EndsWith(".txt", r.OutputPath);
        var bytes = File.ReadAllBytes(r.OutputPath);
        Assert.Equal(new FileInfo(r.OutputPath).Length, r.BytesWritten);
        // The file must start with the UTF-8 byte order mark EF BB BF.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes[..3]);
        var text = File.ReadAllText(r.OutputPath);
        Assert.Contains("サンプル 花子 様", text);
        Assert.Contains("■概要", text);
        // Every heading the shared splitter finds in the reading text must appear bracketed in the
        // output, so no section is dropped.
        foreach (var (heading, _) in FortuneKit.Pdf.PdfReportComponents.SplitReadingTextOrdered(request.ReadingText))
            Assert.Contains($"【{heading}】", text);
    }

    [Fact]
    public void Rtf_export_is_rich_text_with_escaped_japanese()
    {
        var r = new TextReportExporter().Export(TextRequest(TextReportFormat.Rtf, Dir()));

        Assert.Equal("Wordで開けるリッチテキスト（.rtf）を作成しました。", r.Message);
        // Read as ASCII, because the RTF is expected to hold Japanese only as escapes.
        var text = File.ReadAllText(r.OutputPath, Encoding.ASCII);
        Assert.StartsWith(@"{\rtf1", text);
        Assert.EndsWith("}", text);
        Assert.Contains(@"\u12469?", text); // サ
        Assert.DoesNotContain("サ", File.ReadAllText(r.OutputPath, Encoding.UTF8));
    }

    [Fact]
    public void Ics_export_writes_one_event_per_appointment_inside_the_window()
    {
        var jst = TimeSpan.FromHours(9);
        AppointmentDto At(string id, int day, string memo = "") =>
            new(id, "山田; 花子", new DateTimeOffset(2026, 3, day, 10, 30, 0, jst), 8000, "仕事, 転職", "予約", memo);
        // The appointments are not in date order; the output must still list a2 before a3.
        var appointments = new[] { At("a3", 20, "二行の\nメモ"), At("a1", 14), At("a2", 15), At("a4", 25) };

        // The window starts on 15 March and spans 7 days. The expectations leave out the 14th and
        // the 25th and keep the 15th and the 20th, so the event count is 2.
        var r = new IcsExporter().Export(new IcsExportRequest(appointments, new DateOnly(2026, 3, 15), 7, Dir()));

        Assert.Equal(2, r.EventCount);
        Assert.Equal("予約 2 件をカレンダー形式（.ics）で書き出しました。", r.Message);
        var ics = File.ReadAllText(r.OutputPath);
        Assert.StartsWith("BEGIN:VCALENDAR\r\n", ics);
        Assert.EndsWith("END:VCALENDAR\r\n", ics);
        Assert.True(ics.IndexOf("UID:a2-", StringComparison.Ordinal) < ics.IndexOf("UID:a3-", StringComparison.Ordinal));
        Assert.DoesNotContain("UID:a1-", ics);
        Assert.DoesNotContain("UID:a4-", ics);
        // 10:30 at UTC+9 is 01:30 UTC, written in the basic UTC form with a trailing Z.
        Assert.Contains("DTSTART:20260315T013000Z", ics);
        // Semicolons and commas in text values are escaped with a backslash, as iCalendar
        // requires.
        Assert.Contains(@"SUMMARY:山田\; 花子 様（仕事\, 転職）", ics);
        // A newline inside the memo is written as the two characters backslash and n.
        Assert.Contains(@"二行の\nメモ", ics);
    }
}
