/*
 * Exports appointments in a date window to an .ics calendar file. After the edition check it
 * requires an output folder and creates it. The calendar builder supplies both the content and the
 * event count, and the file name carries the start date, the day count and the current time.
 */
using System.Text;
using MayaPro.Application.Operations;
using FortuneKit.Pdf;

namespace MayaPro.Pdf;

public sealed class IcsExporter : IIcsExporter
{
    public IcsExportResult Export(IcsExportRequest request)
    {
        if (!ToolsPdfCommon.IsPremiumBuild) return new IcsExportResult(
            "", 0, 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("予約のカレンダー書き出し（.ics）"));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        Directory.CreateDirectory(request.OutputDirectory);
        var built = IcsCalendarBuilder.Build(request.Appointments, request.FromDate, request.Days);
        string path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"予約カレンダー_{request.FromDate:yyyyMMdd}_{request.Days}日間_{DateTime.Now:yyyyMMdd_HHmmss}.ics"));
        // Written as UTF-8 without a byte-order mark.
        File.WriteAllText(path, built.Content, new UTF8Encoding(false));
        return new IcsExportResult(path, new FileInfo(path).Length, built.EventCount, DateTimeOffset.Now,
            $"予約 {built.EventCount} 件をカレンダー形式（.ics）で書き出しました。");
    }
}
