/*
 * The AI jobs through the classes as App.ConfigureServices joins them: one LlamaServerHost shared
 * by the polisher, the chat service and the SNS generator. The llama-server stand-in is copied next
 * to the test assembly, where the host looks for the program; the model is a small file made here.
 * These tests change process environment variables, so they run apart from the other classes.
 */
using FortuneKit.Application.Operations;
using FortuneKit.LocalAi;
using MayaPro.Desktop;

namespace MayaPro.Tests.LocalAi;

/// <summary>
/// Tests in one collection already run one at a time; DisableParallelization also keeps this
/// collection from overlapping any other collection.
/// </summary>
[CollectionDefinition(nameof(LocalAiEnvironment), DisableParallelization = true)]
public sealed class LocalAiEnvironment;

[Collection(nameof(LocalAiEnvironment))]
public sealed class LocalAiTests : IDisposable
{
    /// <summary>
    /// Each awaited call is capped at 60 seconds with WaitAsync, so a hung call fails the test
    /// instead of blocking the run.
    /// </summary>
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(60);

    private readonly string _folder = Directory.CreateTempSubdirectory("maya-llm-").FullName;
    /// <summary>
    /// Every host made through Host() is kept here so that Dispose can dispose each one.
    /// </summary>
    private readonly List<LlamaServerHost> _hosts = [];

    public LocalAiTests()
    {
        var model = Path.Combine(_folder, "tiny.gguf");
        // The file holds just four bytes; the host finds it through the MAYA_PRO_LLM_MODEL
        // variable set next.
        File.WriteAllBytes(model, [0x47, 0x47, 0x55, 0x46]);
        Environment.SetEnvironmentVariable("MAYA_PRO_LLM_MODEL", model);
        // Clearing the disable flag removes any value left over in the process, so each test
        // starts with the local AI enabled.
        Environment.SetEnvironmentVariable("MAYA_PRO_DISABLE_LLM", null);
    }

    private LlamaServerHost Host()
    {
        var host = new LlamaServerHost(MayaAppPlatform.LocalAi);
        _hosts.Add(host);
        return host;
    }

    /// <summary>
    /// Wired as in the app: the offline polisher is passed into the server-backed polisher as its
    /// fallback.
    /// </summary>
    private static PolishReadingTextUseCase Polish(LlamaServerHost host) => new(new LlamaServerTextPolisher(
        host, MayaAppPlatform.PolisherSystemPrompt, new OfflineTextPolisher(MayaAppPlatform.OfflinePolisherTrailer)));

    private static GenerateSocialPostUseCase Social(LlamaServerHost host) =>
        new(new LlamaServerSocialPostGenerator(host, new OfflineSocialPostComposer()));

    private static AskAiAssistantUseCase Chat(LlamaServerHost host) => new(new LocalAiChatService(host, MayaAppPlatform.ChatUnavailableGuidance));

    private static readonly SocialPostRequest Post = new(
        "サンプル 花子さんの「赤い竜」×音1。キーワードは「誕生」と「統合」。", ["マヤ暦", "ツォルキン"], ["サンプル 花子"]);

    [Fact]
    public async Task Chat_answers_through_the_local_server()
    {
        var host = Host();
        // The question is padded with spaces, and the expected answer is that question with the
        // spaces trimmed.
        var answer = await Chat(host).ExecuteAsync("【用語辞典】\n- キン: 260日の1日", "  キンとは何ですか？  ").WaitAsync(Limit);

        Assert.True(host.IsAvailable());
        Assert.Equal("キンとは何ですか？", answer);
    }

    [Fact]
    public async Task Polisher_returns_the_servers_text()
    {
        var result = await Polish(Host()).ExecuteAsync("【概要】  \n\n\n\nあなたは  赤い竜です。").WaitAsync(Limit);

        Assert.Equal(LlamaServerTextPolisher.Mode, result.Mode);
        // The expected text has the run of blank lines collapsed to one and the doubled space
        // reduced to one. The mode must be the server polisher's, not the offline fallback's.
        Assert.Equal("【概要】\n\nあなたは 赤い竜です。", result.Text);
    }

    [Fact]
    public async Task Social_post_draft_leaves_out_the_customer_names()
    {
        var result = await Social(Host()).ExecuteAsync(Post).WaitAsync(Limit);

        Assert.Equal(LlamaServerSocialPostGenerator.Mode, result.Mode);
        Assert.Contains("赤い竜", result.Text);
        Assert.Contains("#マヤ暦 #ツォルキン", result.Text);
        // The names in Post's third argument must not appear in the draft, while the theme text
        // and the hashtags from the first two arguments must.
        Assert.DoesNotContain("花子", result.Text);
        Assert.DoesNotContain("サンプル", result.Text);
    }

    [Fact]
    public async Task Disable_variable_turns_the_local_ai_off()
    {
        // Set before the host is created. With the flag at "1", the host must report itself
        // unavailable and the chat must return the fixed guidance text.
        Environment.SetEnvironmentVariable("MAYA_PRO_DISABLE_LLM", "1");
        var host = Host();

        Assert.False(host.IsAvailable());
        Assert.Equal(MayaAppPlatform.ChatUnavailableGuidance, await Chat(host).ExecuteAsync("", "キンとは？").WaitAsync(Limit));
    }

    public void Dispose()
    {
        // Hosts are disposed first; then both variables are cleared and the folder holding the
        // model file is deleted.
        _hosts.ForEach(h => h.Dispose());
        Environment.SetEnvironmentVariable("MAYA_PRO_LLM_MODEL", null);
        Environment.SetEnvironmentVariable("MAYA_PRO_DISABLE_LLM", null);
        Directory.Delete(_folder, recursive: true);
    }
}
