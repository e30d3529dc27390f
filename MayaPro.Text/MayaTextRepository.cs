/*
 * Serves the reading texts that the composers look up by key. The texts live in the JSON file
 * Data/maya_texts.json, embedded in this assembly as "MayaPro.Text.Data.maya_texts.json"; Default
 * reads it once, on first use, and keeps one dictionary per kind of text. Keys are matched
 * ordinally and exactly: fortunes by key ("doc_disclaimer", "year_tone_5", "month_rel_Guide" ...),
 * relations by KinRelation name ("Guide"), oracles by role ("guide"), gaps by context ("birth",
 * "year", "day"), tones by number and kind ("nature", "year"), wavespells and castles by number,
 * colours by Color name ("Red"), seal themes by seal number and MayaThemes key ("love") and the
 * glossary by term. A key with no text gives null.
 */
using System.Text.Json;
using MayaPro.Text.Models;

namespace MayaPro.Text;

/// <summary>
/// 鑑定文の辞書。同梱の文面データ（maya_texts.json）をキーで引く。見つからないキーは null を返す。
/// </summary>
public sealed class MayaTextRepository
{
    /// <summary>Manifest name of the embedded text file (LogicalName in MayaPro.Text.csproj).</summary>
    private const string ResourceName = "MayaPro.Text.Data.maya_texts.json";

    private static readonly Lazy<MayaTextRepository> DefaultLazy = new(Load);

    /// <summary>同梱の文面データから作った共有インスタンス。</summary>
    public static MayaTextRepository Default => DefaultLazy.Value;

    private readonly Dictionary<string, string> _fortunes;
    private readonly Dictionary<string, RelationEntry> _relations;
    private readonly Dictionary<string, string> _oracles;
    private readonly Dictionary<string, string> _gaps;
    private readonly Dictionary<(int ToneNo, string Kind), string> _tones;
    private readonly Dictionary<int, string> _wavespells;
    private readonly Dictionary<int, string> _castles;
    private readonly Dictionary<string, ColorEntry> _colors;
    private readonly Dictionary<(int SealNo, string Theme), string> _sealThemes;
    private readonly Dictionary<string, GlossaryEntry> _glossary;

    private MayaTextRepository(TextData data)
    {
        // ToDictionary throws on a repeated key, so a duplicated entry in the file fails Default
        // on first use instead of one text silently hiding another.
        _fortunes = data.Fortunes.ToDictionary(e => e.Key, e => e.Text, StringComparer.Ordinal);
        _relations = data.Relations.ToDictionary(e => e.Relation, StringComparer.Ordinal);
        _oracles = data.Oracles.ToDictionary(e => e.Role, e => e.Text, StringComparer.Ordinal);
        _gaps = data.Gaps.ToDictionary(e => e.Context, e => e.Text, StringComparer.Ordinal);
        _tones = data.Tones.ToDictionary(e => (e.ToneNo, e.Kind), e => e.Text);
        _wavespells = data.Wavespells.ToDictionary(e => e.WaveNo, e => e.Text);
        _castles = data.Castles.ToDictionary(e => e.CastleNo, e => e.Text);
        _colors = data.Colors.ToDictionary(e => e.Color, StringComparer.Ordinal);
        _sealThemes = data.SealThemes.ToDictionary(e => (e.SealNo, e.Theme), e => e.Text);
        _glossary = data.Glossary.ToDictionary(e => e.Term, StringComparer.Ordinal);
        Glossary = data.Glossary;
    }

    /// <summary>用語集（ファイルの並び順）。</summary>
    public IReadOnlyList<GlossaryEntry> Glossary { get; }

    /// <summary>共通の読み物（doc_*・month_*・day_*・year_tone_N・compat_* など）。</summary>
    public string? FindFortune(string key) => _fortunes.GetValueOrDefault(key);

    /// <summary>関係の名前と解説（キーは KinRelation の名前）。</summary>
    public RelationEntry? FindRelation(string key) => _relations.GetValueOrDefault(key);

    /// <summary>オラクルの役割の解説（guide / analog / antipode / occult）。</summary>
    public string? FindOracle(string role) => _oracles.GetValueOrDefault(role);

    /// <summary>黒キンの解説（birth / year / day）。</summary>
    public string? FindGap(string context) => _gaps.GetValueOrDefault(context);

    /// <summary>音の解説（kind は nature＝出生の音 / year＝年回りの音）。</summary>
    public string? FindTone(int toneNo, string kind) => _tones.GetValueOrDefault((toneNo, kind));

    /// <summary>ウェイブスペル（1〜20）の解説。</summary>
    public string? FindWavespell(int no) => _wavespells.GetValueOrDefault(no);

    /// <summary>城（1〜5）の解説。</summary>
    public string? FindCastle(int no) => _castles.GetValueOrDefault(no);

    /// <summary>紋章の色の解説（キーは Color の名前：Red / White / Blue / Yellow）。</summary>
    public ColorEntry? FindColor(string key) => _colors.GetValueOrDefault(key);

    /// <summary>紋章（1〜20）×鑑定テーマ（<see cref="MayaThemes"/> のキー）の解説。</summary>
    public string? FindSealTheme(int sealNo, string theme) => _sealThemes.GetValueOrDefault((sealNo, theme));

    /// <summary>用語集から 1 語を引く。</summary>
    public GlossaryEntry? FindGlossaryTerm(string term) => _glossary.GetValueOrDefault(term);

    private static MayaTextRepository Load()
    {
        using var stream = typeof(MayaTextRepository).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException($"埋め込みリソース {ResourceName} が見つかりません。");
        var data = JsonSerializer.Deserialize<TextData>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidOperationException($"{ResourceName} が空です。");
        return new MayaTextRepository(data);
    }

    /// <summary>maya_texts.json の形（各配列の要素は Models の記録型）。</summary>
    private sealed record TextData(
        List<FortuneEntry> Fortunes,
        List<RelationEntry> Relations,
        List<OracleEntry> Oracles,
        List<GapEntry> Gaps,
        List<ToneEntry> Tones,
        List<WavespellEntry> Wavespells,
        List<CastleEntry> Castles,
        List<ColorEntry> Colors,
        List<SealThemeEntry> SealThemes,
        List<GlossaryEntry> Glossary);
}
