/*
 * Questions to the in-app assistant. The caller builds the system prompt (what the assistant may
 * answer from, such as the glossary and the chart on screen); the chat service answers through the
 * local AI, or with its guidance message when the local AI cannot be used.
 */
namespace FortuneKit.Application.Operations;

/// <summary>アプリ内アシスタントとの問答（ローカル AI）。</summary>
public interface ILocalAiChat
{
    /// <summary>システムプロンプトを前提に質問へ答える。</summary>
    Task<string> AskAsync(string systemPrompt, string question, CancellationToken ct = default);
}

/// <summary>AI アシスタントへの質問。</summary>
public sealed class AskAiAssistantUseCase
{
    private readonly ILocalAiChat _chat;

    public AskAiAssistantUseCase(ILocalAiChat chat)
    {
        _chat = chat;
    }

    /// <summary>質問への回答文を返す。</summary>
    public Task<string> ExecuteAsync(string systemPrompt, string question, CancellationToken ct = default) =>
        _chat.AskAsync(systemPrompt, question.Trim(), ct);
}
