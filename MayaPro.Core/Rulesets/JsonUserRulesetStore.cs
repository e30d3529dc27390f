/*
 * Keeps the user's own rule set as JSON in the per-user MayaPro data folder. Load returns null
 * when nothing has been saved.
 */
using System.Text.Json;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Rulesets;

/// <summary>ユーザー定義の流派の保存先。</summary>
public interface IUserRulesetStore
{
    /// <summary>保存済みの流派（未保存なら null）。</summary>
    MayaProfileSettings? Load();

    /// <summary>流派を保存する。</summary>
    void Save(MayaProfileSettings settings);
}

/// <summary>ユーザー定義の流派を JSON ファイルに保存する実装。</summary>
public sealed class JsonUserRulesetStore : IUserRulesetStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    /// <summary>既定の保存先（%LOCALAPPDATA%\MayaPro\user-ruleset.json）を使う。</summary>
    public JsonUserRulesetStore()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MayaPro", "user-ruleset.json"))
    {
    }

    /// <summary>指定パスに保存する。</summary>
    public JsonUserRulesetStore(string path) => _path = path;

    /// <inheritdoc/>
    public MayaProfileSettings? Load()
        => File.Exists(_path) ? JsonSerializer.Deserialize<MayaProfileSettings>(File.ReadAllText(_path), Options) : null;

    /// <inheritdoc/>
    public void Save(MayaProfileSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
