/*
 * SNS post drafting from a topic summary of the current reading. The forbidden terms (the names of
 * the person read and of the selected customer) never appear in a draft, whichever way it was
 * made; Mode tells the user how the draft was made.
 */
namespace FortuneKit.Application.Operations;

/// <summary>SNS 投稿文の下書きの依頼（話題の要約、ハッシュタグの種、載せてはいけない語）。</summary>
public sealed record SocialPostRequest(string TopicSummary, IReadOnlyList<string> HashtagSeeds, IReadOnlyList<string>? ForbiddenTerms);

/// <summary>SNS 投稿文の下書きと、どの方法で作ったかの説明。</summary>
public sealed record SocialPostResult(string Text, string Mode);

/// <summary>SNS 投稿文の下書きを作る部品。</summary>
public interface ISocialPostGenerator
{
    /// <summary>依頼から下書きを作る（禁止語は含めない）。</summary>
    Task<SocialPostResult> GenerateAsync(SocialPostRequest request, CancellationToken ct = default);
}

/// <summary>SNS 投稿文の下書き作成。</summary>
public sealed class GenerateSocialPostUseCase
{
    private readonly ISocialPostGenerator _generator;

    public GenerateSocialPostUseCase(ISocialPostGenerator generator)
    {
        _generator = generator;
    }

    /// <summary>下書きと作成方法の説明を返す。</summary>
    public Task<SocialPostResult> ExecuteAsync(SocialPostRequest request, CancellationToken ct = default) =>
        _generator.GenerateAsync(request, ct);
}
