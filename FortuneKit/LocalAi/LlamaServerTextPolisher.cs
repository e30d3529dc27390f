/*
 * Polishes a reading text through llama-server with the app's editor prompt. When the local AI
 * cannot be used, fails, or answers with nothing, the fallback polisher (the offline tidy-up)
 * gives the result and its own Mode.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>llama-server による鑑定文の仕上げ（使えなければ代わりの整形）。</summary>
public sealed class LlamaServerTextPolisher : ILocalTextPolisher
{
    /// <summary>ローカル AI で整えたことを利用者に伝える文。</summary>
    public const string Mode = "ローカルAIで文章を整えました。内容をご確認ください。";

    private readonly LlamaServerHost _host;
    private readonly string _systemPrompt;
    private readonly ILocalTextPolisher _fallback;

    public LlamaServerTextPolisher(LlamaServerHost host, string systemPrompt, ILocalTextPolisher fallback)
    {
        _host = host;
        _systemPrompt = systemPrompt;
        _fallback = fallback;
    }

    public async Task<PolishedTextResult> PolishAsync(string text, CancellationToken ct = default)
    {
        var polished = await _host.CompleteAsync(_systemPrompt, text, 2048, ct).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(polished)
            ? await _fallback.PolishAsync(text, ct).ConfigureAwait(false)
            : new PolishedTextResult(polished.Trim(), Mode);
    }
}
