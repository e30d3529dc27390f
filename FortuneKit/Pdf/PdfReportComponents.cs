/*
 * Page parts shared by every report: page setup (A4, margins, page colour, the default text style
 * in the report font and, for trial copies, the watermark), the footer with the practitioner's
 * branding, headings, key/value table rows, the classic cover page, file names, and the reading
 * text split into its 【heading】 sections.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

/// <summary>鑑定書のページ部品。</summary>
public static class PdfReportComponents
{
    /// <summary>古典調の表紙に載せる文言。</summary>
    public sealed record ClassicCoverContent(string Title, string Tagline, string Mark, string Sub, string Note);

    /// <summary>用紙・余白・ページ色・既定の文字書式を設定し、体験版なら透かしを重ねる。</summary>
    public static void ConfigurePage(PageDescriptor page, PdfReportContext c)
    {
        var p = c.Palette;
        page.Size(PageSizes.A4);
        page.Margin(40);
        // A theme may override the page colour; when it does not, the page is white.
        page.PageColor(c.Theme.PageBgOverride ?? Colors.White);
        // Every text on the page inherits this family, size and ink colour unless a later call
        // overrides them.
        page.DefaultTextStyle(x => x.FontFamily(c.FontFamily).FontSize(10.5f).FontColor(p.Ink));
        if (c.IsTrial)
        {
            // The hex alpha 30 (48 of 255, about 19%) is prepended to Enji in #AARRGGBB form, so
            // "#8B2F39" becomes "#308B2F39". This expects Enji to be #RRGGBB. Foreground draws the
            // watermark over the page content.
            page.Foreground().AlignCenter().AlignMiddle().Text(c.TrialWatermark).FontSize(56).FontColor("#30" + p.Enji.TrimStart('#')).Bold();
        }
    }

    /// <summary>ページ下端に屋号と連絡先を入れる。</summary>
    public static void AddFooter(PageDescriptor page, PdfReportContext c)
    {
        var p = c.Palette;
        // Blank address or contact parts are dropped and the rest are joined with a full-width
        // space, so an empty profile leaves the right-hand cell empty.
        var contact = string.Join("　", new[] { c.Profile.Address, c.Profile.Contact }.Where(s => !string.IsNullOrWhiteSpace(s)));
        // The padding before and after the top border sets the gap above the rule and the gap
        // between the rule and the text.
        page.Footer().PaddingTop(8).BorderTop(0.6f).BorderColor(p.Line).PaddingTop(4).Row(row =>
        {
            // Two equal relative items split the width: the brand goes on the left and the
            // contact, right-aligned, on the right.
            row.RelativeItem().Text(c.Profile.Brand).FontSize(7.5f).FontColor(p.SubInk);
            row.RelativeItem().AlignRight().Text(contact).FontSize(7.5f).FontColor(p.SubInk);
        });
    }

    /// <summary>ページの表題（体験版は接頭辞付き）と副題、その下の罫線。</summary>
    public static void AddHeading(ColumnDescriptor column, PdfReportContext c, string title, string? sub = null)
    {
        var p = c.Palette;
        column.Item().Text(c.Title(title)).FontSize(17).SemiBold().FontColor(p.Navy);
        if (!string.IsNullOrWhiteSpace(sub))
            column.Item().PaddingTop(3).Text(sub).FontSize(9.5f).FontColor(p.SubInk);
        // The rule uses the accent colour and sits under the subtitle when there is one, otherwise
        // directly under the title.
        column.Item().PaddingTop(6).LineHorizontal(1).LineColor(p.Enji);
    }

    /// <summary>本文中の節見出し（左に臙脂の帯、下に罫線）。</summary>
    public static void SectionHeading(IContainer container, PdfReportContext c, string title)
    {
        var p = c.Palette;
        container.BorderBottom(0.6f).BorderColor(p.Line).PaddingBottom(3).Row(row =>
        {
            // A fixed 4-point coloured strip and a 6-point gap form the band. The title takes the
            // remaining width.
            row.ConstantItem(4).Background(p.Enji);
            row.ConstantItem(6);
            row.RelativeItem().Text(title).FontSize(12.5f).SemiBold().FontColor(p.Navy);
        });
    }

    /// <summary>2 列の表に項目名と値の 1 行を足す。値の改行はそのまま改行になる。</summary>
    public static void AddKeyValueRow(TableDescriptor table, PdfReportContext c, string key, string value)
    {
        var p = c.Palette;
        table.Cell().Background(p.Washi).BorderBottom(0.6f).BorderColor(p.Line).Padding(5).Text(key).FontSize(9.5f).SemiBold().FontColor(p.Navy);
        // The extra line height keeps multi-line values readable. Only the key cell gets the light
        // panel fill.
        table.Cell().BorderBottom(0.6f).BorderColor(p.Line).Padding(5).Text(value).FontSize(9.5f).LineHeight(1.45f);
    }

    /// <summary>古典調の表紙を 1 ページ加える（お客様名・テーマ・暦の方式・作成日・屋号）。</summary>
    public static void AddClassicCoverPage(IDocumentContainer container, PdfReportContext c, string customerName, string theme,
        string ruleSetLine, ClassicCoverContent content, string? extraLine = null)
    {
        var p = c.Palette;
        // The honorific is added only when the name, ignoring trailing spaces, does not already
        // end with 様. So "サンプル様" stays as it is and "サンプル" becomes "サンプル 様".
        var shown = customerName.TrimEnd().EndsWith('様') ? customerName : customerName + " 様";
        container.Page(page =>
        {
            // The cover uses the same page setup as the other pages, so the report font and any
            // trial watermark apply to it too.
            ConfigurePage(page, c);
            // A thick outer border, 6 points of padding and a thin inner border make a double
            // frame. The vertical padding keeps the text away from the frame.
            page.Content().Border(1.5f).BorderColor(p.Enji).Padding(6).Border(0.6f).BorderColor(p.Line).PaddingVertical(60).Column(col =>
            {
                // Trial copies show the prefix, trimmed of its surrounding spaces, as a line above
                // the title.
                if (c.IsTrial) col.Item().PaddingBottom(8).AlignCenter().Text(c.TrialTitlePrefix.Trim()).FontSize(12).SemiBold().FontColor(p.Enji);
                col.Item().AlignCenter().Text(content.Title).FontSize(26).SemiBold().FontColor(p.Navy);
                col.Item().PaddingTop(12).AlignCenter().Text(content.Tagline).FontSize(11).FontColor(p.SubInk);
                // The mark is centred inside a fixed 110-point square frame.
                col.Item().PaddingTop(40).AlignCenter().Width(110).Height(110).Border(2).BorderColor(p.Enji).AlignCenter().AlignMiddle()
                    .Text(content.Mark).FontSize(54).Bold().FontColor(p.Enji);
                col.Item().PaddingTop(30).AlignCenter().Text(content.Sub).FontSize(13).SemiBold().FontColor(p.Enji);
                col.Item().PaddingTop(50).AlignCenter().Text(shown).FontSize(22).SemiBold().FontColor(p.Ink);
                if (!string.IsNullOrWhiteSpace(theme)) col.Item().PaddingTop(10).AlignCenter().Text(theme).FontSize(11.5f).FontColor(p.Ink);
                col.Item().PaddingTop(6).AlignCenter().Text(ruleSetLine).FontSize(9.5f).FontColor(p.SubInk);
                if (!string.IsNullOrWhiteSpace(extraLine)) col.Item().PaddingTop(6).AlignCenter().Text(extraLine).FontSize(9.5f).FontColor(p.SubInk);
                // The date is the local date when the page is composed, with month and day written
                // without leading zeros.
                col.Item().PaddingTop(6).AlignCenter().Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(9.5f).FontColor(p.SubInk);
                col.Item().PaddingTop(50).AlignCenter().Text(c.Profile.Brand).FontSize(12).SemiBold().FontColor(p.Navy);
                col.Item().PaddingTop(16).PaddingHorizontal(50).AlignCenter().Text(content.Note).FontSize(8.5f).FontColor(p.SubInk);
            });
        });
    }

    /// <summary>ファイル名に使えない文字（Windows の禁止文字と制御文字）を _ に替える。</summary>
    public static string MakeSafeFileName(string name)
    {
        // GetInvalidFileNameChars depends on the OS, so the Windows set is added to keep names
        // valid when the file is moved to Windows.
        var invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToHashSet();
        var safe = new string(name.Select(ch => invalid.Contains(ch) || char.IsControl(ch) ? '_' : ch).ToArray()).Trim();
        // Trimming runs after replacement. A name that is empty or all spaces becomes "_", and
        // "a/b" becomes "a_b".
        return safe.Length == 0 ? "_" : safe;
    }

    /// <summary>「【見出し】\n本文」の並びを見出し→本文にする（同じ見出しは最初のもの）。</summary>
    public static IReadOnlyDictionary<string, string> SplitReadingText(string text)
    {
        var map = new Dictionary<string, string>();
        // TryAdd keeps the first body for a repeated heading, and later sections with the same
        // heading are ignored.
        foreach (var (heading, body) in SplitReadingTextOrdered(text)) map.TryAdd(heading, body);
        return map;
    }

    /// <summary>「【見出し】\n本文」の並びを文書の順のまま (見出し, 本文) にする。最初の見出しより前の文は捨てる。</summary>
    public static IReadOnlyList<(string Heading, string Body)> SplitReadingTextOrdered(string text)
    {
        var list = new List<(string, string)>();
        string? heading = null;
        var body = new List<string>();
        // Before the first heading, heading is null, so Flush only clears the collected lines and
        // that leading text is dropped.
        void Flush()
        {
            // The lines are joined untouched and only the whole body is trimmed, so inner
            // indentation and blank lines are kept.
            if (heading is not null) list.Add((heading, string.Join("\n", body).Trim()));
            body.Clear();
        }

        // Null is treated as empty and gives an empty list. "\r\n" is normalised to "\n", but a
        // lone '\r' is not.
        foreach (var line in (text ?? "").Replace("\r\n", "\n").Split('\n'))
        {
            var t = line.Trim();
            // After trimming, a heading line starts with 【, ends with 】, has text between them and
            // has no earlier 】. So "【総合】" gives "総合", while "【】" and "【A】と【B】" stay body text.
            if (t.Length > 2 && t[0] == '【' && t[^1] == '】' && t.IndexOf('】') == t.Length - 1)
            {
                Flush();
                heading = t[1..^1];
            }
            else body.Add(line);
        }
        // This final flush adds the last section, which no following heading would otherwise
        // close.
        Flush();
        return list;
    }

    /// <summary>見出し heading の節の最初の段落（空行まで）。節がなければ空文字。</summary>
    public static string FirstParagraph(string text, string heading)
    {
        if (!SplitReadingText(text).TryGetValue(heading, out var body)) return "";
        // Paragraphs are split at "\n\n", and pieces are trimmed with empty ones dropped. For
        // example, "A\nB\n\nC" gives "A\nB", and an empty body gives "".
        return body.Replace("\r\n", "\n").Split("\n\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault() ?? "";
    }
}
