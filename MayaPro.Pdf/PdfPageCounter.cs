/*
 * Counts a PDF's pages by matching page-object markers in the raw file bytes, and never returns
 * less than 1.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace MayaPro.Pdf;

internal static class PdfPageCounter
{
    /// <summary>
    /// The word boundary stops /Type /Pages tree nodes from matching.
    /// </summary>
    private static readonly Regex PageObjectPattern = new(@"/Type\s*/Page\b", RegexOptions.Compiled);

    public static int Count(string pdfPath)
    {
        // 内部に圧縮ストリームがあるため、非ASCIIを潰さないLatin-1で生のバイトを走査する。
        string raw = Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
        int count = PageObjectPattern.Matches(raw).Count;
        return count > 0 ? count : 1;
    }
}
