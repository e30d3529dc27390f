/*
 * Keeps the report layout as indented JSON at one path fixed at construction. Web defaults write
 * property names in camelCase and read them case-insensitively. Load returns null instead of
 * throwing, while Save lets errors propagate.
 */
using System.IO;
using System.Text.Json;

namespace MayaPro.Application.Operations;

/// <summary>
/// 報告章構成の Json ファイル保存実装（<see cref="IReportLayoutStore"/>）。
/// 未保存・読込失敗なら null を返し、呼び出し側で
/// <see cref="ReportLayoutCatalog.CreateDefault"/> にフォールバックする。
/// </summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    private readonly string _path;

    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>指定パスで保存先を受け取る。</summary>
    public JsonReportLayoutStore(string path) => _path = path;

    /// <summary>
    /// 既定の保存先（ローカルアプリデータ配下の MayaPro 報告レイアウトファイル）。
    /// </summary>
    public static string DefaultPath
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MayaPro", "report-layout.json");

    /// <inheritdoc/>
    public ReportLayoutSettings? Load()
    {
        // Any failure, such as a locked file or malformed JSON, becomes null, so a broken file
        // falls back just like a missing one.
        try
        {
            if (!File.Exists(_path)) return null;
            return JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options);
        }
        catch { return null; }
    }

    /// <inheritdoc/>
    public void Save(ReportLayoutSettings settings)
    {
        // GetFullPath gives even a bare file name a parent directory to create.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
