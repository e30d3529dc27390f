/*
 * Builds an SNS post draft without the local AI: the topic summary, one inviting line and the
 * hashtags made from the seeds. Also holds the rules both generators share: how seeds become
 * hashtags, and how forbidden terms are removed. A forbidden term is removed whole, and so is each
 * part of it of two or more characters (a family or given name written apart), so "サンプル 花子"
 * also removes "サンプル" and "花子".
 */
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>AI を使わない定型の SNS 投稿文の下書き。</summary>
public sealed class OfflineSocialPostComposer : ISocialPostGenerator
{
    /// <summary>定型文で作ったことを利用者に伝える文。</summary>
    public const string Mode = "ローカルAIが利用できないため、定型文で下書きを作成しました。";

    public Task<SocialPostResult> GenerateAsync(SocialPostRequest request, CancellationToken ct = default) =>
        Task.FromResult(new SocialPostResult(Compose(request), Mode));

    /// <summary>話題の要約・誘いの一文・ハッシュタグを並べ、禁止語を除く。</summary>
    public string Compose(SocialPostRequest request)
    {
        var draft = $"{request.TopicSummary.Trim()}\n自分らしいリズムを大切に、今日の一歩を選んでみませんか。\n\n{Hashtags(request.HashtagSeeds)}";
        return RemoveForbiddenTerms(draft, request.ForbiddenTerms).Trim();
    }

    /// <summary>種の語から空白と # を除き、重複を除いて「#語」を空白区切りで並べる。</summary>
    internal static string Hashtags(IReadOnlyList<string> seeds) =>
        string.Join(" ", seeds.Select(s => Regex.Replace(s, @"[\s#＃]", "")).Where(s => s.Length > 0).Distinct().Select(s => "#" + s));

    /// <summary>禁止語（と、その 2 文字以上の部分）を文から取り除く。</summary>
    internal static string RemoveForbiddenTerms(string text, IReadOnlyList<string>? terms)
    {
        if (terms is null)
        {
            return text;
        }

        var words = terms.Where(t => !string.IsNullOrWhiteSpace(t))
            .SelectMany(t => t.Split([' ', '　'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(part => part.Length >= 2).Prepend(t.Trim()))
            .Distinct()
            .OrderByDescending(w => w.Length);
        foreach (var word in words)
        {
            text = text.Replace(word, "", StringComparison.Ordinal);
        }

        return text;
    }
}
