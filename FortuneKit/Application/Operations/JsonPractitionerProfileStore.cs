/*
 * Keeps the practitioner profile (store name, address, contact, colour, mark, disclaimer) as one
 * JSON file. Load falls back to the default profile the app hands in when the file is missing or
 * cannot be read; Save writes the whole profile.
 */
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定者プロフィールを JSON ファイルに保存する。</summary>
public sealed class JsonPractitionerProfileStore : IPractitionerProfileStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string path;
    private readonly PractitionerProfile defaultProfile;

    public JsonPractitionerProfileStore(string path, PractitionerProfile defaultProfile)
    {
        this.path = path;
        this.defaultProfile = defaultProfile;
    }

    public PractitionerProfile Load() => JsonFile.Read<PractitionerProfile>(path, Options) ?? defaultProfile;

    public void Save(PractitionerProfile profile) => JsonFile.Write(path, profile, Options);
}
