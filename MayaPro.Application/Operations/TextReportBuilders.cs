/*
 * Turns a text-report request into the two file formats of the text export: plain text, and rich
 * text that word processors open. Both carry the same lines in the same order: the title block,
 * the reading text with its 【】 headings, the summary table grouped as in the request, and the
 * practitioner's brand and disclaimer.
 */
using System.Text;

namespace MayaPro.Application.Operations;

/// <summary>鑑定文の整形テキスト（.txt）。</summary>
public static class PlainTextReportBuilder
{
    /// <summary>書き出す本文を組み立てる。</summary>
    public static string Build(TextReportExportRequest request)
        => string.Join("\n", Lines(request).Select(l => l.Text)) + "\n";

    /// <summary>本文の行（見出し行かどうか付き）。RTF も同じ行から作る。</summary>
    internal static IEnumerable<(string Text, bool IsHeading)> Lines(TextReportExportRequest r)
    {
        yield return (r.Theme, true);
        yield return ($"{r.CustomerName} 様", false);
        if (!string.IsNullOrWhiteSpace(r.Subtitle)) yield return (r.Subtitle, false);
        yield return ("", false);
        foreach (var line in (r.ReadingText ?? "").Replace("\r\n", "\n").Trim().Split('\n'))
            yield return (line, line.StartsWith('【') && line.Contains('】'));
        foreach (var group in (r.SummaryLines ?? []).GroupBy(x => x.Group))
        {
            yield return ("", false);
            yield return ($"■{group.Key}", true);
            foreach (var x in group)
                yield return ($"・{x.Label}：{x.Value.Replace("|", "／")}" + (string.IsNullOrWhiteSpace(x.Note) ? "" : $"（{x.Note}）"), false);
        }
        if (r.Profile is { } p)
        {
            yield return ("", false);
            yield return (string.IsNullOrWhiteSpace(p.PractitionerName) ? p.Brand : $"{p.Brand}　{p.PractitionerName}", false);
            if (!string.IsNullOrWhiteSpace(p.Disclaimer)) yield return (p.Disclaimer, false);
        }
    }
}

/// <summary>鑑定文のリッチテキスト（.rtf、Word で開ける）。</summary>
public static class RtfReportBuilder
{
    /// <summary>書き出す本文を組み立てる（ASCII のみ。日本語は \u で書く）。</summary>
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fnil\fcharset128 MS Mincho;}}\f0\fs21" + "\n");
        foreach (var (text, heading) in PlainTextReportBuilder.Lines(request))
            sb.Append(heading ? @"{\b " : "").Append(Escape(text)).Append(heading ? "}" : "").Append(@"\par").Append('\n');
        return sb.Append('}').ToString();
    }

    private static string Escape(string text)
    {
        var sb = new StringBuilder();
        foreach (var c in text)
        {
            if (c is '\\' or '{' or '}') sb.Append('\\').Append(c);
            else if (c < 0x80) sb.Append(c);
            else sb.Append(@"\u").Append((short)c).Append('?');
        }
        return sb.ToString();
    }
}
