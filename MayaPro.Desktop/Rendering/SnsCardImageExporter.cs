/*
 * Exports cards as PNG files. It checks for the premium edition, makes sure the output folder
 * exists, chooses the pixel size, builds the element tree, names the file from the template, date,
 * size and theme, and renders the tree offscreen. It returns the path, dimensions and file byte
 * length. ExportWeek repeats this for seven consecutive days, but only for the TodayKin template.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using MayaPro.Application.Operations;
using MayaPro.Core.Services;
using MayaPro.Presentation.Navigation;

namespace MayaPro.Desktop.Rendering;

public sealed class SnsCardImageExporter : ISnsCardImageExporter
{
    public SnsCardExportResult Export(SnsCardExportRequest request)
    {
        // The edition check runs before any directory is created, so a non-premium edition writes
        // nothing to disk.
        if (!AppEdition.IsPremium)
        {
            throw new InvalidOperationException(MayaProTools.PremiumOnlyMessage("SNS投稿素材スタジオ"));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        var (width, height) = SizeOf(request.Size);

        FrameworkElement root = SnsCardElementBuilder.Build(request, width, height);
        // The file name includes the date, so each day in a week export gets its own file.
        // Exporting the same inputs again overwrites the earlier file, because File.Create
        // truncates it.
        var fileName = SnsCardFileNaming.BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme);
        var outputPath = Path.Combine(request.OutputDirectory, fileName);

        RenderElementToPng(root, outputPath, width, height);

        return new SnsCardExportResult(outputPath, width, height, new FileInfo(outputPath).Length);
    }

    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request)
    {
        // Templates other than TodayKin are exported once and returned as a one-item list.
        if (request.Template != SnsCardTemplateKind.TodayKin)
        {
            return [Export(request)];
        }

        var results = new List<SnsCardExportResult>();
        for (var offset = 0; offset < 7; offset++)
        {
            var target = request.Date.AddDays(offset);
            // The loop stops at the first date past MaxDate. For example, a start two days before
            // MaxDate produces three files.
            if (target > KinCalculator.MaxDate)
            {
                break;
            }

            // The with expression copies the request and changes only Date.
            results.Add(Export(request with { Date = target }));
        }

        return results;
    }

    private static (int Width, int Height) SizeOf(SnsCardSizeKind size)
    {
        // Portrait cards are 1080 × 1350 (4:5); every other size value gives a 1080 square.
        return size == SnsCardSizeKind.Portrait ? (1080, 1350) : (1080, 1080);
    }

    private static void RenderElementToPng(FrameworkElement element, string outputPath, int width, int height)
    {
        // The tree has no window to lay it out, so Measure, Arrange and UpdateLayout must run
        // first. Without them the bitmap would render an unlaid-out tree.
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();

        // At 96 DPI one unit equals one pixel, so the 1080-unit layout fills exactly 1080 bitmap
        // pixels.
        var rtb = new RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
        rtb.Render(element);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(rtb));
        // The stream is disposed when this method returns, which is before Export reads the file
        // length.
        using var fileStream = File.Create(outputPath);
        encoder.Save(fileStream);
    }
}
