/*
 * Drafts an SNS post through llama-server from the topic summary and the hashtags. The draft then
 * loses every forbidden term; when the local AI cannot be used, fails, or leaves nothing, the
 * offline composer makes the draft instead.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>llama-server による SNS 投稿文の下書き（使えなければ定型文）。</summary>
public sealed class LlamaServerSocialPostGenerator : ISocialPostGenerator
{
    /// <summary>ローカル AI で作ったことを利用者に伝える文。</summary>
    public const string Mode = "ローカルAIで投稿文の下書きを作成しました。内容をご確認ください。";

    private const string SystemPrompt = "あなたはマヤ暦（ツォルキン）の鑑定者がSNSに載せる投稿文の下書きを書く日本語のアシスタントです。渡された話題の要約だけを根拠に、140字程度のやわらかな敬体の投稿文を書いてください。個人名や個人を特定できる情報は書かないこと。未来や成果を保証する表現は使わないこと。最後に指定のハッシュタグを付けること。出力は投稿文の本文のみとすること。";

    private readonly LlamaServerHost _host;
    private readonly OfflineSocialPostComposer _offline;

    public LlamaServerSocialPostGenerator(LlamaServerHost host, OfflineSocialPostComposer offline)
    {
        _host = host;
        _offline = offline;
    }

    public async Task<SocialPostResult> GenerateAsync(SocialPostRequest request, CancellationToken ct = default)
    {
        var prompt = $"{request.TopicSummary.Trim()}\nハッシュタグ: {OfflineSocialPostComposer.Hashtags(request.HashtagSeeds)}";
        var draft = await _host.CompleteAsync(SystemPrompt, prompt, 400, ct).ConfigureAwait(false);
        var cleaned = OfflineSocialPostComposer.RemoveForbiddenTerms(draft ?? "", request.ForbiddenTerms).Trim();
        return cleaned.Length == 0
            ? await _offline.GenerateAsync(request, ct).ConfigureAwait(false)
            : new SocialPostResult(cleaned, Mode);
    }
}
