/*
 * Keeps the app state as one JSON file. Every call reads the file anew; a missing or unreadable
 * file reads as the default state, and a save goes through a temporary file so that an
 * interrupted write leaves the previous file whole.
 */
using System.Text.Json;

namespace FortuneKit.Application.Startup;

/// <summary>アプリ状態を JSON ファイルに保存する。</summary>
public sealed class JsonAppStateStore : IAppStateStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string path;

    public JsonAppStateStore(string path)
    {
        this.path = path;
    }

    public AppStateDto Load() => JsonFile.Read<AppStateDto>(path, Options) ?? new AppStateDto();

    public void Save(AppStateDto state) => JsonFile.Write(path, state, Options);

    public void SetLastPdfFolder(string folder) => Save(Load() with { LastPdfFolder = folder });
}
