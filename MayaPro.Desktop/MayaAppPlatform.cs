/*
 * Gathers the fixed values and path rules that the app hands to the shared FortuneKit layers:
 * names, environment variable names, prompt texts, file locations, database options, local AI
 * settings, the default profile and the backup format. Paths start from the per-user local
 * application data folder. A non-blank MAYA_PRO_DATA_DIR redirects the database, report layout,
 * cockpit notes and mail templates, but not the licence token, app state or practitioner profile.
 * The path properties and CreateDataOptions read the environment on every access, so a changed
 * variable applies on the next call.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Data;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace MayaPro.Desktop;

/// <summary>MayaPro のプラットフォーム契約（FortuneKit の各抽象層に渡す具象値の集約）。</summary>
internal static class MayaAppPlatform
{
    /// <summary>正式な製品名。</summary>
    public const string ProductName = "マヤ暦プロプレミアム鑑定ソフト";

    /// <summary>%LOCALAPPDATA% 配下のデータフォルダー名。</summary>
    public const string AppDataFolderName = "MayaPro";

    // --- アクティベーション（ライセンス）契約 ---
    /// <summary>MayaPro トークン署名の公開鍵（SPKI PEM）。</summary>
    public const string LicensePublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER3A0WWJWO/uEvbc4HKYPrXo7IYWL
        ZMicjWmhyp8+J12Xtcjsgrcpw7rJIVbPqMtOCFWEbQPFGPXUtxpmhUTYpQ==
        -----END PUBLIC KEY-----

        """;

    /// <summary>ローカル AI を一括無効化する環境変数。</summary>
    public const string DisableLlmEnvVarName = "MAYA_PRO_DISABLE_LLM";

    /// <summary>ローカル LLM のモデルファイルを上書きする環境変数。</summary>
    public const string LlmModelEnvVarName = "MAYA_PRO_LLM_MODEL";

    /// <summary>SQLCipher 鍵の環境変数（未設定ならユーザー/マシンから派生した開発用鍵を使う）。</summary>
    public const string DbKeyEnvVarName = "MAYA_PRO_DB_KEY";

    /// <summary>データディレクトリ（DB 等の保存先）の上書き環境変数。
    /// 未設定なら <see cref="LocalAppDataRoot"/>（%LOCALAPPDATA%\MayaPro）。</summary>
    public const string DataDirEnvVarName = "MAYA_PRO_DATA_DIR";

    /// <summary>鑑定文を整える AI 向けのシステムプロンプト。</summary>
    public const string PolisherSystemPrompt = "あなたはマヤ暦（ツォルキン）の鑑定文を整える日本語の編集者です。渡された鑑定文を、意味・事実・占いの判断を一切変えずに、より自然で読みやすい敬体の日本語へ整えてください。キン・太陽の紋章・銀河の音・ウェイブスペル・城・オラクル・ガイド・類似・反対・神秘・黒キンなどの専門用語は、意味を解釈し直さず、そのままの表記で残すこと。キン番号・音の番号・年齢・日付などの数値は変えないこと。新しい主張・断定・運勢の予言・誇張は決して追加しないこと。同じ内容を繰り返さないこと。セクション見出し【...】と文章の構成はそのまま保つこと。出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。";

    /// <summary>オフライン整形時に添える結びの一文。</summary>
    public const string OfflinePolisherTrailer = "本鑑定はマヤ暦（ツォルキン）に基づく傾向の整理としてお読みください。";

    /// <summary>AI が利用できないときのチャット案内文。</summary>
    public const string ChatUnavailableGuidance = "このPCでは軽量AIが利用できないため、AIによる回答はできません。操作方法は「お読みください」ガイド、マヤ暦の用語は「用語辞典・マスタ」画面をご覧ください。";

    /// <summary>
    /// Recomputed on each access; nothing here creates the folder.
    /// </summary>
    public static string LocalAppDataRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFolderName);

    /// <summary>アクティベーション（license-premium.token）の配置先。</summary>
    public static string LicenseTokenPath => Path.Combine(LocalAppDataRoot, "license-premium.token");

    /// <summary>アプリ状態（app-state.json）の保存先。</summary>
    public static string AppStatePath => Path.Combine(LocalAppDataRoot, "app-state.json");

    /// <summary>鑑定者プロフィール（practitioner-profile.json）の保存先。</summary>
    public static string PractitionerProfilePath => Path.Combine(LocalAppDataRoot, "practitioner-profile.json");

    /// <summary>印刷レポート（PDF）のレイアウト設定の保存先（<c>report-layout.json</c>）。
    /// <c>MAYA_PRO_DATA_DIR</c> があればその配下、無ければ %LOCALAPPDATA%\MayaPro。</summary>
    public static string ReportLayoutPath
    {
        get
        {
            // Whitespace-only values count as unset, and a set value is trimmed, so " D:\maya "
            // gives D:\maya\report-layout.json. Neither branch adds the Data subfolder that the
            // database path uses.
            var dataDir = Environment.GetEnvironmentVariable(DataDirEnvVarName);
            return !string.IsNullOrWhiteSpace(dataDir)
                ? Path.Combine(dataDir.Trim(), "report-layout.json")
                : Path.Combine(LocalAppDataRoot, "report-layout.json");
        }
    }

    /// <summary>コックピットのメモの保存先（cockpit-notes.json）。置き場は <see cref="ReportLayoutPath"/> と同じ。</summary>
    public static string CockpitNotesPath
    {
        get
        {
            // Same rule as ReportLayoutPath with a different file name; each of the three
            // properties repeats the rule on its own.
            var dataDir = Environment.GetEnvironmentVariable(DataDirEnvVarName);
            return !string.IsNullOrWhiteSpace(dataDir)
                ? Path.Combine(dataDir.Trim(), "cockpit-notes.json")
                : Path.Combine(LocalAppDataRoot, "cockpit-notes.json");
        }
    }

    /// <summary>メール文案テンプレートの保存先（mail-templates.json）。置き場は <see cref="ReportLayoutPath"/> と同じ。</summary>
    public static string MailTemplatesPath
    {
        get
        {
            var dataDir = Environment.GetEnvironmentVariable(DataDirEnvVarName);
            return !string.IsNullOrWhiteSpace(dataDir)
                ? Path.Combine(dataDir.Trim(), "mail-templates.json")
                : Path.Combine(LocalAppDataRoot, "mail-templates.json");
        }
    }

    /// <summary>
    /// Builds the SQLite settings. The default database lands in LocalAppDataRoot\Data\maya-pro.db,
    /// while an override directory receives maya-pro.db directly, with no Data level.
    /// </summary>
    public static SqliteDataOptions CreateDataOptions()
    {
        var dataDir = Environment.GetEnvironmentVariable(DataDirEnvVarName);
        var root = string.IsNullOrWhiteSpace(dataDir) ? Path.Combine(LocalAppDataRoot, "Data") : dataDir.Trim();
        var path = Path.Combine(root, "maya-pro.db");
        var key = Environment.GetEnvironmentVariable(DbKeyEnvVarName);
        // A non-blank MAYA_PRO_DB_KEY is used after trimming; otherwise the derived key applies,
        // so the same file opened under another user or machine name gets a different key.
        var effectiveKey = string.IsNullOrWhiteSpace(key) ? DeriveLocalDevelopmentKey() : key.Trim();
        return new SqliteDataOptions(path, effectiveKey);
    }

    /// <summary>ローカルデータベースの開発用暗号化キー。ユーザー名とマシン名から派生するため、環境変数の鍵なしでも各端末で動作する。
    /// 注意: このキーを失うと暗号化されたデータベースは読めなくなる。</summary>
    private static string DeriveLocalDevelopmentKey()
    {
        // SHA-256 of the UTF-8 bytes of the user name, machine name and a fixed suffix, joined by
        // '|', then hex-encoded by Convert.ToHexString into 64 uppercase characters. Renaming the
        // account or the PC changes the result.
        var material = Environment.UserName + "|" + Environment.MachineName + "|MayaPro";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(material)));
    }

    /// <summary>オフラインのローカル AI（LLM）設定。既定モデルは Qwen2.5-1.5B-Instruct Q4_K_M。</summary>
    public static LocalAiOptions LocalAi { get; } = new(
        DataFolderName: AppDataFolderName,
        DisableEnvVar: DisableLlmEnvVarName,
        ModelEnvVar: LlmModelEnvVarName,
        DefaultModelFileName: "qwen2.5-1.5b-instruct-q4_k_m.gguf",
        ModelDownloadUrl: "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
        ModelSha256: "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e",
        EmbeddedModelBytes: 1_117_320_736L);

    /// <summary>Brand-neutral default practitioner profile (overridable in Backstage → store details).</summary>
    public static PractitionerProfile DefaultProfile { get; } = new(
        Name: "マヤ暦プロ鑑定",
        Address: "",
        Contact: "",
        BrandColorHex: "#1F2A30",
        Mark: "暦",
        Disclaimer: "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    /// <summary>バックアップの書式（FortuneKit.Security.BackupFormatOptions）。</summary>
    public static BackupFormatOptions BackupFormat { get; } = new(
        ProductId: "MAYA_BACKUP_V1",
        ProductDisplayName: "MayaProBackup",
        ZipFileBaseName: "maya-pro");
}
