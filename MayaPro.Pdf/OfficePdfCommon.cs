/*
 * Section titles for the office-style single-page documents (follow-up letter, preparation
 * sheets): the title in the palette's navy over a thin rule.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MayaPro.Pdf;

/// <summary>事務系PDF（お便り・準備シート）の共通部品。</summary>
internal static class OfficePdfCommon
{
    /// <summary>節の見出し（紺の太字、下に罫線）。</summary>
    public static void SectionTitle(IContainer container, PdfReportContext c, string title, float size = 12f)
    {
        var p = c.Palette;
        container.BorderBottom(0.8f).BorderColor(p.Line).PaddingBottom(3)
            .Text(title).FontSize(size).SemiBold().FontColor(p.Navy);
    }
}
