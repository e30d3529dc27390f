/*
 * Stores the greeting, closing and disclaimer texts for mail readings as indented JSON at a single
 * path. Loading falls back to the built-in defaults when the file is missing, cannot be read or
 * parsed, or deserializes to null. Saving writes the complete text to a side file first and then
 * moves it over the target.
 */
using System.Text.Json;

namespace MayaPro.Application.Operations;

/// <summary>
/// メール鑑定の共通文（冒頭・末尾・免責）。
/// 保存済みの設定が無いとき、または読めないときは <see cref="Default"/> がそのまま使われる。
/// </summary>
public sealed record MailTemplateSet(
    string Greeting,
    string Closing,
    string Disclaimer)
{
    /// <summary>
    /// 「メール鑑定」の規定値。`{customerName}` と `{category}` は差し込み用のプレースホルダー。
    /// </summary>
    public static MailTemplateSet Default { get; } = new(
        Greeting:
            "{customerName} 様\n\n" +
            "この度はメール鑑定にお申し込みいただき、誠にありがとうございます。\n" +
            "ご依頼いただきましたテーマ「{category}」について、マヤ暦（ツォルキン）の出生キンをもとに鑑定いたしましたので、下記のとおりお届けいたします。",
        Closing:
            "以上、{customerName} 様の鑑定内容をお届けいたします。\n" +
            "ご不明な点や、さらに深掘りしたい点がございましたら、お気軽にご返信ください。",
        Disclaimer:
            "※ 本鑑定はマヤ暦（ツォルキン）に基づく傾向の整理であり、将来の結果を保証するものではありません。医療・法律・税務・投資など専門領域の判断は、必ず各分野の専門家へご相談ください。");
}

/// <summary>
/// メール鑑定の共通文（冒頭・末尾・免責）を JSON に保存する実装。
/// </summary>
public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    /// <summary>
    /// Web defaults give camelCase property names on write and case-insensitive matching on read.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private string _path;

    public JsonMailTemplateStore(string path) => _path = path;

    public MailTemplateSet Load()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return MailTemplateSet.Default;
            }

            var text = File.ReadAllText(_path);
            // A file containing only the JSON literal null deserializes to null, so it also yields
            // the defaults.
            return JsonSerializer.Deserialize<MailTemplateSet>(text, Options) ?? MailTemplateSet.Default;
        }
        catch
        {
            // 壊れている場合は規定値に戻す。
            return MailTemplateSet.Default;
        }
    }

    public void Save(MailTemplateSet templates)
    {
        // The parent folder is created first, so the first save works on a fresh install.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // Writing to a side file and then moving it with overwrite means an interrupted write
        // leaves only the temporary file partial. The target keeps its previous content.
        var tmp = _path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(templates, Options));
        File.Move(tmp, _path, overwrite: true);
    }
}
