/*
 * AI polishing of a reading text. The polisher decides how the text is polished (the local AI
 * when it is available, the offline tidy-up otherwise) and says which in Mode, a message shown to
 * the user as it is.
 */
namespace FortuneKit.Application.Operations;

/// <summary>整えた鑑定文と、どの方法で整えたかの説明。</summary>
public sealed record PolishedTextResult(string Text, string Mode);

/// <summary>鑑定文を整える部品（ローカル AI またはオフライン整形）。</summary>
public interface ILocalTextPolisher
{
    /// <summary>鑑定文を意味を変えずに整える。</summary>
    Task<PolishedTextResult> PolishAsync(string text, CancellationToken ct = default);
}

/// <summary>鑑定文の AI 仕上げ。</summary>
public sealed class PolishReadingTextUseCase
{
    private readonly ILocalTextPolisher _polisher;

    public PolishReadingTextUseCase(ILocalTextPolisher polisher)
    {
        _polisher = polisher;
    }

    /// <summary>鑑定文を整えて、結果と方法の説明を返す。</summary>
    public Task<PolishedTextResult> ExecuteAsync(string text, CancellationToken ct = default) =>
        _polisher.PolishAsync(text, ct);
}
