/*
 * The polisher used when the local AI cannot be used. It changes no wording: it only tidies the
 * layout (line ends, trailing spaces, runs of blank lines) and adds the closing sentence once, so
 * polishing the same text twice gives the same result.
 */
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>AI を使わない決まった手順の整形（体裁の整理と結びの一文）。</summary>
public sealed class OfflineTextPolisher : ILocalTextPolisher
{
    /// <summary>オフライン整形を使ったことを利用者に伝える文。</summary>
    public const string Mode = "ローカルAIが利用できないため、オフライン整形（体裁の整理と結びの一文）を適用しました。";

    private readonly string _trailer;

    public OfflineTextPolisher(string trailer)
    {
        _trailer = trailer;
    }

    public Task<PolishedTextResult> PolishAsync(string text, CancellationToken ct = default) =>
        Task.FromResult(new PolishedTextResult(Polish(text), Mode));

    /// <summary>行末の空白を除き、3 行以上の空行を 1 行にまとめ、結びの一文が無ければ末尾に添える。</summary>
    public string Polish(string text)
    {
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Select(l => l.TrimEnd());
        var body = Regex.Replace(string.Join("\n", lines), "\n{3,}", "\n\n").Trim('\n');
        if (string.IsNullOrWhiteSpace(_trailer) || body.Contains(_trailer, StringComparison.Ordinal))
        {
            return body;
        }

        return body.Length == 0 ? _trailer : body + "\n\n" + _trailer;
    }
}
