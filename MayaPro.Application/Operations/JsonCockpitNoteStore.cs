/*
 * Keeps per-client session notes as one JSON object that maps each client ID to a list of notes.
 * Every public method reads the whole file, changes the map in memory, then writes it back through
 * a temporary file, so the only state kept between calls is the path. Notes without an ID get one
 * derived from their content on each read and save, which lets Update and Delete reach entries
 * that were saved without IDs.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using FortuneKit.Application.Operations;

namespace MayaPro.Application.Operations;

/// <summary>鑑定席のメモを来談者 ID 単位でユーザー領域に保存する。</summary>
public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    /// <summary>
    /// Web defaults use camelCase property names and read names case-insensitively; indentation
    /// keeps the file readable.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string path;

    public JsonCockpitNoteStore(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// An unknown client gives an empty list, never null, and that list is not stored.
    /// </summary>
    public IReadOnlyList<CockpitNoteEntry> Load(string customerId) =>
        ReadAll().GetValueOrDefault(customerId, new List<CockpitNoteEntry>());

    public void Append(string customerId, CockpitNoteEntry entry)
    {
        var map = ReadAll();
        var notes = map.TryGetValue(customerId, out var existing)
            ? new List<CockpitNoteEntry>(existing)
            : new List<CockpitNoteEntry>();
        // An entry without an ID gets the content hash ID here, so two appended entries with
        // identical content and no ID end up sharing one ID.
        notes.Add(EnsureId(entry));
        map[customerId] = notes;
        WriteAll(map);
    }

    public void Update(string customerId, CockpitNoteEntry entry)
    {
        var map = ReadAll();
        if (!map.TryGetValue(customerId, out var existing)) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        var notes = existing.Select(EnsureId).ToList();
        // If the incoming entry has a blank ID it never matches, because every stored ID is
        // already filled, so this throws. With duplicate IDs, only the first match is replaced.
        var index = notes.FindIndex(x => x.EntryId == entry.EntryId);
        if (index < 0) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        notes[index] = EnsureId(entry);
        map[customerId] = notes;
        WriteAll(map);
    }

    public void Delete(string customerId, string entryId)
    {
        var map = ReadAll();
        if (!map.TryGetValue(customerId, out var notes)) return;
        map[customerId] = notes.Select(EnsureId).Where(x => x.EntryId != entryId).ToList();
        // A client left with no notes is removed, so the file never holds empty lists. An entry ID
        // that is not found still rewrites the unchanged map.
        if (map[customerId].Count == 0) map.Remove(customerId);
        WriteAll(map);
    }

    public void DeleteAll(string customerId)
    {
        var map = ReadAll();
        // Nothing is written when the client has no notes.
        if (!map.Remove(customerId)) return;
        WriteAll(map);
    }

    private Dictionary<string, List<CockpitNoteEntry>> ReadAll()
    {
        // A missing file counts as an empty store; the first save creates it.
        if (!File.Exists(path)) return new Dictionary<string, List<CockpitNoteEntry>>();
        try
        {
            var map = JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(path), Options)
                      ?? new Dictionary<string, List<CockpitNoteEntry>>();
            // IDs are filled in on every read but are only persisted the next time the map is
            // written.
            return map.ToDictionary(pair => pair.Key, pair => pair.Value.Select(EnsureId).ToList());
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // An unreadable file raises an error instead of reading as empty, so a following save
            // cannot replace it with an empty map.
            throw new InvalidDataException($"鑑定メモファイルを読み込めません。ファイルを保護したまま復旧してください: {path}", ex);
        }
    }

    private void WriteAll(Dictionary<string, List<CockpitNoteEntry>> map)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path) ?? throw new InvalidOperationException("鑑定メモの保存先が不正です。"));
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(map, Options));
        // The full map goes to a sibling .tmp file first and is then moved over the target, so an
        // interrupted write leaves the previous file intact.
        File.Move(tmp, path, overwrite: true);
    }

    private static CockpitNoteEntry EnsureId(CockpitNoteEntry entry)
    {
        if (!string.IsNullOrWhiteSpace(entry.EntryId)) return entry;
        // The ID is "N-legacy-" plus the first 20 lowercase hex characters of the SHA-256 of the
        // round-trip timestamp, theme, elapsed seconds and text joined by "|". The same content
        // always gives the same ID.
        var raw = $"{entry.SavedAt:O}|{entry.Theme}|{entry.ElapsedSeconds}|{entry.Text}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw))).ToLowerInvariant();
        return entry with { EntryId = "N-legacy-" + hash[..20] };
    }
}
