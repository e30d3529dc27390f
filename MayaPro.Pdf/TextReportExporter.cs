/*
 * Writes a customer's reading to disk as rich text or plain text. It checks the edition, validates
 * the inputs and creates the folder, then picks a builder by format. The file is named from the
 * customer and the current time, and the result reports the written path and its size on disk.
 */
using System.Text;
using MayaPro.Application.Operations;
using FortuneKit.Pdf;

namespace MayaPro.Pdf;

public sealed class TextReportExporter : ITextReportExporter
{
    public TextReportExportResult Export(TextReportExportRequest request)
    {
        if (!ToolsPdfCommon.IsPremiumBuild) return new TextReportExportResult(
            "", 0, DateTimeOffset.Now, MayaProTools.PremiumOnlyMessage("鑑定文のテキスト/RTF書き出し"));

        ToolsPdfCommon.Validate(request.CustomerName, request.OutputDirectory);
        bool rtf = request.Format == TextReportFormat.Rtf;
        string content = rtf
            ? RtfReportBuilder.Build(request)
            : PlainTextReportBuilder.Build(request);
        string extension = rtf ? "rtf" : "txt";
        string path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
            $"{ToolsPdfCommon.SafeName(request.CustomerName)}_{DateTime.Now:yyyyMMdd_HHmmss}_鑑定文.{extension}"));
        // RTF is written without a byte-order mark, so the file begins directly with the RTF
        // content. Plain text gets one so that editors detect UTF-8.
        File.WriteAllText(path, content, rtf ? new UTF8Encoding(false) : new UTF8Encoding(true));
        return new TextReportExportResult(path, new FileInfo(path).Length, DateTimeOffset.Now,
            rtf ? "Wordで開けるリッチテキスト（.rtf）を作成しました。" : "整形テキスト（.txt）を作成しました。");
    }
}
