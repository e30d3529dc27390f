/*
 * Seller-side command handlers for licensing. GenerateKeys creates a P-256 ECDSA key pair as PEM
 * files. IssueToken decodes a customer request code into a license key and machine hash and signs
 * a token bound to that one hash. GenerateBatch signs numbered serials with no machine hash and
 * writes them to a TSV file. Missing or invalid arguments are logged and the method returns
 * without throwing, and all output goes through Log.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace MayaPro.Desktop.Cli;

/// <summary>
/// 販売者（作者）専用のライセンス運用CLIモード。
/// </summary>
internal static class LicenseCli
{
    /// <summary>
    /// The file names are fixed, so running this again in the same folder overwrites the earlier
    /// pair. The public PEM is also printed so it can be pasted into the app.
    /// </summary>
    public static void GenerateKeys(string dir)
    {
        Directory.CreateDirectory(Path.GetFullPath(dir));
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var privatePem = ecdsa.ExportPkcs8PrivateKeyPem();
        var publicPem = ecdsa.ExportSubjectPublicKeyInfoPem();
        var privatePath = Path.Combine(dir, "license-private-key.pem");
        var publicPath = Path.Combine(dir, "license-public-key.pem");
        File.WriteAllText(privatePath, privatePem);
        File.WriteAllText(publicPath, publicPem);

        Log("秘密鍵を書き出しました（販売者のみ保管・配布禁止）: " + privatePath);
        Log("公開鍵を書き出しました（アプリへ埋め込む）: " + publicPath);
        Log("");
        Log("=== 公開鍵PEM（MayaLicensing.PublicKeyPem へ貼り付け）===");
        Log(publicPem);
    }

    public static void IssueToken(string? privateKeyPath, string? requestCode, string? reason, string? outPath)
    {
        // Both checks return before any key is loaded, so nothing is signed on bad arguments.
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }

        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。");
            return;
        }

        using var ecdsa = ECDsa.Create();
        // The key from the PEM file replaces the default key from Create. A file that is not a
        // readable EC key makes this call throw.
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));
        // Trimming strips whitespace picked up when pasting. A code that is not valid base64url or
        // JSON throws during decoding.
        var (key, hash) = DecodeRequest(requestCode.Trim());

        var service = new LicenseService();
        // The single-element hash array binds the token to one machine. Empty strings returned by
        // GetProp are passed on unchanged.
        var token = service.IssueToken(key, new[] { hash }, ecdsa, reason!).Compact;

        // The token is written to a file only when an output path is given, but it is always
        // logged.
        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, token);
            Log("認証キーを書き出しました: " + outPath);
        }

        Log("=== 認証キー（顧客へ返送）===");
        Log(token);
        Log("");
        Log($"対象マシンハッシュ: {hash} / ライセンスキー: {key} / 事由: {reason}");
    }

    public static void GenerateBatch(string? privateKeyPath, int count, string? outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }

        if (count <= 0 || count > 100000)
        {
            Log("エラー: --count は1〜100000で指定してください。");
            return;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));
        var service = new LicenseService();

        // 汎用キーは機械非固定（machineHashsを空）。どの端末でも使え、オフラインのまま即座に有効化される。
        var lines = new List<string> { "serial\tlicense_key" };
        for (var i = 1; i <= count; i++)
        {
            // Serials are zero-padded to five digits, so prefix MP and i = 7 give MP-00007. The
            // value 100000 gets six digits.
            var serial = $"{prefix}-{i:D5}";
            var token = service.IssueToken(serial, Array.Empty<string>(), ecdsa, "batch");
            lines.Add(serial + "\t" + token.Compact);
        }

        // Without an output path, the file goes to the temp folder with a timestamp in local time.
        var destination = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath;
        // The first line is a header row, and the file ends with a trailing newline.
        File.WriteAllText(destination, string.Join(Environment.NewLine, lines) + Environment.NewLine);
        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log("書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: " + destination);
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    /// <summary>base64url(JSON{licenseKey,machineHash[,...]}) を分解する。</summary>
    private static (string LicenseKey, string MachineHash) DecodeRequest(string requestCode)
    {
        var raw = Encoding.UTF8.GetString(FromBase64Url(requestCode));
        using var document = JsonDocument.Parse(raw);
        var root = document.RootElement;
        var key = GetProp(root, "licenseKey", "LicenseKey");
        var hash = GetProp(root, "machineHash", "MachineHash");
        return (key, hash);
    }

    /// <summary>
    /// The names are tried in order and the first string-valued property wins. If none is present,
    /// or none is a string, the result is an empty string.
    /// </summary>
    private static string GetProp(JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var element) && element.ValueKind == JsonValueKind.String)
            {
                return element.GetString() ?? "";
            }
        }

        return "";
    }

    private static byte[] FromBase64Url(string value)
    {
        var normalized = value.Replace('-', '+').Replace('_', '/');
        // Restores the padding that base64url drops. A length of 10 gives (4 − 10 % 4) % 4 = 2 '='
        // characters, and a length of 12 gives none.
        normalized = normalized.PadRight(normalized.Length + (4 - normalized.Length % 4) % 4, '=');
        return Convert.FromBase64String(normalized);
    }

    private static void Log(string message)
    {
        // コンソールが無いWinExe起動でも見えるよう、一時ファイルにも書く。
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "maya-license-cli.log"), message + Environment.NewLine);
        // Each message is also appended to a fixed file in the temp folder before being written to
        // the console.
        Console.WriteLine(message);
    }
}
