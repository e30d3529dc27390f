/*
 * Text forms of a reading for the text export: the same blocks (title, customer, subtitle, the
 * summary rows by group, the 【heading】 sections, the disclaimer and the brand) written as plain
 * UTF-8 text or as RTF that Word opens, with non-ASCII characters as \u escapes.
 */
using System.Text;
using FortuneKit.Pdf;
using MayaPro.Application.Operations;

namespace MayaPro.Pdf;

/// <summary>鑑定文の書き出し内容（見出しか本文か）の並び。</summary>
internal static class TextReportBlocks
{
    public static IEnumerable<(string Text, bool Heading)> Of(TextReportExportRequest r)
    {
        yield return ($"マヤ暦鑑定書　{r.Theme}", true);
        var name = r.CustomerName.TrimEnd().EndsWith('様') ? r.CustomerName : r.CustomerName + " 様";
        yield return (name, false);
        if (!string.IsNullOrWhiteSpace(r.Subtitle)) yield return (r.Subtitle, false);
        yield return ($"作成日：{DateTime.Now:yyyy年M月d日}", false);
        foreach (var g in (r.SummaryLines ?? []).GroupBy(l => l.Group))
        {
            yield return ($"■ {g.Key}", true);
            foreach (var l in g)
                yield return ($"・{l.Label}：{l.Value}" + (string.IsNullOrWhiteSpace(l.Note) ? "" : $"（{l.Note}）"), false);
        }
        foreach (var (heading, body) in PdfReportComponents.SplitReadingTextOrdered(r.ReadingText))
        {
            if (string.IsNullOrWhiteSpace(body)) continue;
            yield return ($"【{heading}】", true);
            yield return (body, false);
        }
        if (r.Profile is { } p)
        {
            if (!string.IsNullOrWhiteSpace(p.Disclaimer)) yield return (p.Disclaimer, false);
            yield return (string.Join("　", new[] { p.Brand, p.Contact }.Where(s => !string.IsNullOrWhiteSpace(s))), false);
        }
    }
}

/// <summary>整形テキスト（.txt）。</summary>
internal static class PlainTextReportBuilder
{
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();
        foreach (var (text, heading) in TextReportBlocks.Of(request))
        {
            if (heading) sb.AppendLine();
            sb.AppendLine(text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
        }
        return sb.ToString().TrimStart();
    }
}

/// <summary>Word で開けるリッチテキスト（.rtf）。</summary>
internal static class RtfReportBuilder
{
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder(@"{\rtf1\ansi\ansicpg932\deff0{\fonttbl{\f0\fnil\fcharset128 Yu Mincho;}}\uc1\f0\fs21" + "\n");
        foreach (var (text, heading) in TextReportBlocks.Of(request))
            sb.Append(heading ? @"\pard\sb240\sa80\b\fs24 " : @"\pard\sa80\b0\fs21 ").Append(Escape(text)).Append(@"\b0\fs21\par" + "\n");
        return sb.Append('}').ToString();
    }

    private static string Escape(string s)
    {
        var sb = new StringBuilder();
        foreach (var ch in s.Replace("\r\n", "\n"))
        {
            if (ch == '\n') sb.Append(@"\line ");
            else if (ch is '\\' or '{' or '}') sb.Append('\\').Append(ch);
            else if (ch > 127) sb.Append(@"\u").Append((short)ch).Append('?');
            else sb.Append(ch);
        }
        return sb.ToString();
    }
}
