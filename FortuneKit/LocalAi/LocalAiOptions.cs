/*
 * Settings of the offline local AI, built once by the app. The model file comes from the
 * environment variable named by ModelEnvVar when it is set, otherwise from the models folder under
 * the per-user data folder, which is where the model download places DefaultModelFileName. A
 * non-blank value of the variable named by DisableEnvVar turns the local AI off. ServerPath names
 * the llama-server program; when null it is looked for next to the app, then on PATH.
 */
namespace FortuneKit.LocalAi;

/// <summary>ローカル AI（llama-server と GGUF モデル）の設定。</summary>
public sealed record LocalAiOptions(
    string DataFolderName,
    string DisableEnvVar,
    string ModelEnvVar,
    string DefaultModelFileName,
    string ModelDownloadUrl,
    string ModelSha256,
    long EmbeddedModelBytes,
    string? ServerPath = null)
{
    /// <summary>ダウンロードしたモデルの既定の置き場（%LOCALAPPDATA%\{DataFolderName}\models\{DefaultModelFileName}）。</summary>
    public string DefaultModelPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        DataFolderName, "models", DefaultModelFileName);

    /// <summary>無効化の環境変数が設定されていれば true。</summary>
    public bool IsDisabled() => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(DisableEnvVar));

    /// <summary>使うモデルファイルのパス（環境変数の指定を優先し、無ければ既定の置き場）。</summary>
    public string ResolveModelPath()
    {
        var overridePath = Environment.GetEnvironmentVariable(ModelEnvVar);
        return string.IsNullOrWhiteSpace(overridePath) ? DefaultModelPath : overridePath.Trim().Trim('"');
    }
}
