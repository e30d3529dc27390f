/*
 * The colours of a report design: dark header fills (Navy), an accent (Gold), headings and rules
 * (Enji), table lines (Line), light panels and zebra rows (Washi), body text (Ink) and notes
 * (SubInk).
 */
namespace FortuneKit.Pdf;

/// <summary>鑑定書デザインの配色。</summary>
public sealed record PdfPalette(
    string Navy,
    string Gold,
    string Enji,
    string Line,
    string Washi,
    string Ink,
    string SubInk);
