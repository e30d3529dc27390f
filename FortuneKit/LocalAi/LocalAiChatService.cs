/*
 * Answers assistant questions through llama-server. When the local AI cannot be used or gives no
 * answer, the fixed guidance message given by the app is the answer.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>llama-server によるアシスタントの問答（使えなければ案内文）。</summary>
public sealed class LocalAiChatService : ILocalAiChat
{
    private readonly LlamaServerHost _host;
    private readonly string _unavailableMessage;

    public LocalAiChatService(LlamaServerHost host, string unavailableMessage)
    {
        _host = host;
        _unavailableMessage = unavailableMessage;
    }

    public async Task<string> AskAsync(string systemPrompt, string question, CancellationToken ct = default)
    {
        var answer = await _host.CompleteAsync(systemPrompt, question, 512, ct).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(answer) ? _unavailableMessage : answer.Trim();
    }
}
