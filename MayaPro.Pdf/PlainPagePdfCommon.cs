/*
 * Shared page and table-cell helpers for the plain PDF layouts (pages without the customer-name
 * header): a themed page wrapping a caller-supplied column body, and a navy header cell.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

internal static class PlainPagePdfCommon
{
    public static void PlainPage(IDocumentContainer container, PdfReportContext c,
        Action<ColumnDescriptor> body)
    {
        // Page setup runs first and the footer last, with the caller's body as the single content
        // column between them.
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            page.Content().Column(body);
            PdfReportComponents.AddFooter(page, c);
        });
    }

    public static void HeaderCell(TableCellDescriptor cell, PdfPalette p, string text, float size = 8.6f)
    {
        cell.Cell()
            .Background(p.Navy)
            .Padding(5)
            .Text(text)
            .FontColor(Colors.White)
            .FontSize(size)
            .SemiBold();
    }
}
