/*
 * Builds an e-mail draft from a reading by splitting it into headed sections and dropping empty
 * sections and the closing ones. It then chooses sections by the chosen category's keywords until
 * the length falls in a window around the target. Build resolves the category and fills through a
 * local Pick helper that shares a running total and a set of chosen indexes. It falls back to
 * document order when keywords are not enough, then joins the chosen sections in their original
 * order. Loose topic text is mapped to a category by id, then by label substring, then by a few
 * fixed words.
 */
using MayaPro.Application.Readings;

namespace MayaPro.Presentation.ViewModels;

/// <summary>
/// 鑑定結果テキストから、メール（納品）本文ドラフトを作る。
///
/// 選んだカテゴリのセクションを優先して目安字数まで詰め、長文鑑定の仕上げセクションは除外する。
/// </summary>
public static class MailDraftBuilder
{
    /// <summary>
    /// Keywords are matched in list order as ordinal substrings of section headers, so earlier
    /// keywords claim sections first.
    /// </summary>
    public sealed record CategoryOption(string Id, string Label, IReadOnlyList<string> PriorityKeywords);

    /// <summary>
    /// Category keywords come first and the core fillers follow; a keyword listed in both is
    /// harmless because sections already used are skipped.
    /// </summary>
    private static string[] Prepend(string[] head, string[] tail) => [.. head.Concat(tail)];

    /// <summary>どのカテゴリーでも優先キーワードの後ろに足す、根の核心セクション。</summary>
    private static readonly string[] CoreFillerKeywords = ["概要の読み", "オラクルの読み", "年運", "総合所見", "テーマ別：総合", "月運", "日運"];

    /// <summary>長文鑑定の「仕上げ」セクション。メール本文では除外する。</summary>
    private static readonly string[] ExcludedKeywords = ["52年運命周期", "古典マヤ暦の日付", "ご利用にあたって"];

    // セクション見出しのキーワード。カテゴリーの大見出しは「テーマ別：種別名」である。
    public static readonly IReadOnlyList<CategoryOption> Categories =
    [
        new CategoryOption("general", "総合", Prepend(["テーマ別：総合", "概要の読み", "×総合", "総合所見"], CoreFillerKeywords)),
        new CategoryOption("love", "恋愛・結婚", Prepend(["テーマ別：恋愛", "×恋愛", "オラクルの読み"], CoreFillerKeywords)),
        new CategoryOption("work", "仕事・転職", Prepend(["テーマ別：仕事", "×仕事", "年運"], CoreFillerKeywords)),
        new CategoryOption("relation", "対人", Prepend(["テーマ別：対人", "×対人", "オラクルの読み"], CoreFillerKeywords)),
        new CategoryOption("money", "金運", Prepend(["テーマ別：金運", "×金運", "月運"], CoreFillerKeywords)),
        new CategoryOption("health", "健康", Prepend(["テーマ別：健康", "×健康", "日運"], CoreFillerKeywords)),
    ];

    /// <summary>
    /// CharCount measures the joined text, so it includes the blank-line separators and can exceed
    /// the sum of the section lengths.
    /// </summary>
    public sealed record MailDraftResult(string Text, int CharCount, int TargetChars, int LowerBound, int UpperBound, IReadOnlyList<string> UsedHeadings);

    /// <param name="readingText">鑑定結果テキスト。</param>
    /// <param name="categoryId">カテゴリーの識別子。</param>
    /// <param name="targetChars">目安字数。下限は 85%、上限は 115%。</param>
    public static MailDraftResult Build(string readingText, string categoryId, int targetChars)
    {
        var category = ResolveCategory(categoryId);
        var sections = ReadingTextSections.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .Where(s => !ExcludedKeywords.Any(k => s.Heading.Contains(k, StringComparison.Ordinal)))
            .ToList();

        // For a target of 1000 the window is 850 to 1150; a target of zero gives 0 and 0.
        var lowerBound = (int)Math.Floor(targetChars * 0.85);
        var upperBound = (int)Math.Ceiling(targetChars * 1.15);

        var usedIndex = new HashSet<int>();
        var total = 0;

        // A section that would push the total past the upper bound is skipped, yet later, shorter
        // sections can still fit.
        void Pick(int i)
        {
            if (usedIndex.Contains(i)) return;
            var len = SectionLength(sections[i]);
            if (total + len > upperBound) return;
            usedIndex.Add(i);
            total += len;
        }

        foreach (var keyword in category.PriorityKeywords)
        {
            // The bound is checked once per keyword, so every section matching one keyword is
            // tried before the pass stops.
            if (total >= lowerBound) break;
            for (var i = 0; i < sections.Count; i++)
            {
                if (!usedIndex.Contains(i) && sections[i].Heading.Contains(keyword, StringComparison.Ordinal))
                    Pick(i);
            }
        }

        // When the keywords alone fall short, sections are taken in document order until the lower
        // bound is reached or the sections run out.
        if (total < lowerBound)
        {
            for (var i = 0; i < sections.Count && total < lowerBound; i++)
                Pick(i);
        }

        // 何も入らない理由が、鑑定結果の見出し方云々で起きてはならない。
        // 最低でも最も短いセクションを一つ出す。
        if (usedIndex.Count == 0 && sections.Count > 0)
            usedIndex.Add(Enumerable.Range(0, sections.Count).MinBy(i => SectionLength(sections[i])));

        // The output keeps the reading's own section order, not the order in which sections were
        // picked.
        var chosen = sections
            .Where((_, i) => usedIndex.Contains(i))
            .ToList();

        var text = string.Join(
            "\n\n",
            chosen.Select(s => s.Heading + "\n" + s.Body));

        return new MailDraftResult(
            Text: text,
            CharCount: text.Length,
            TargetChars: targetChars,
            LowerBound: lowerBound,
            UpperBound: upperBound,
            UsedHeadings: chosen.Select(s => s.Heading).ToList());
    }

    /// <summary>
    /// 識別子が一致するカテゴリーを返す。見つからなければ先頭のカテゴリー。
    /// </summary>
    public static CategoryOption ResolveCategory(string categoryId)
        => Categories.FirstOrDefault(c => c.Id == categoryId) ?? Categories[0];

    /// <summary>
    /// 識別子・表示名や、その一部を含む文字列から、該当するカテゴリーを返す。
    /// 見つからなければ先頭のカテゴリー。
    /// </summary>
    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return Categories[0];
        var t = text.Trim();

        // The id match ignores case, so "LOVE" gives the love category.
        var viaId = Categories.FirstOrDefault(c => c.Id.Equals(t, StringComparison.OrdinalIgnoreCase));
        if (viaId is not null) return viaId;

        // Containment is tested both ways and the first category in list order wins, so "総合金運"
        // gives general rather than money.
        var viaCat = Categories.FirstOrDefault(c => c.Label.Contains(t, StringComparison.Ordinal) || t.Contains(c.Label, StringComparison.Ordinal));
        if (viaCat is not null) return viaCat;

        if (t is "結婚" or "恋愛") return Categories.First(c => c.Id == "love");
        if (t is "転職" or "仕事") return Categories.First(c => c.Id == "work");
        if (t is "人間関係") return Categories.First(c => c.Id == "relation");
        if (t is "お金") return Categories.First(c => c.Id == "money");

        // Any other text falls back to the first category, general.
        return Categories[0];
    }

    /// <summary>見出し・改行・本文を合わせたセクションの長さ。</summary>
    private static int SectionLength((string Heading, string Body) section) => section.Heading.Length + 1 + section.Body.Length;
}
