/*
 * Holds the twenty wavespell readings, keyed "1" to "20". Wavespell n starts on KIN 13(n − 1) + 1,
 * so its seal is number (13(n − 1)) mod 20 + 1, and each body sets that seal's phrases from
 * SealReadingTraits into one sentence frame. The entries are built once at first use, and the
 * index points into that same list.
 */
namespace MayaPro.Text.Library;

/// <summary>
/// [Premium] ウェイブスペル（13日の波、1〜20）のライブラリ。キーは波の番号（"1"〜"20"）。
/// 見出しは「第2ウェイブスペル・白い魔法使いの波」の形。
/// </summary>
public static class WavespellLibrary
{
    /// <summary>Category label written into all 20 entries.</summary>
    public const string CategoryName = "ウェイブスペル";

    /// <summary>Wavespells 1 to 20 in order, so Entries[n − 1] is wavespell n.</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>Exact lookup by the unpadded number: "7" finds wavespell 7, "07" gives null.</summary>
    public static PremiumReadingEntry? Find(string key) =>
        Index.TryGetValue(key, out var e) ? e : null;

    /// <summary>Reuses the string lookup; 0, 21 or a negative number gives null.</summary>
    public static PremiumReadingEntry? Find(int wavespellNo) => Find(wavespellNo.ToString());

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>(20);
        for (var no = 1; no <= 20; no++)
        {
            var t = SealReadingTraits.Seals[13 * (no - 1) % 20];
            list.Add(new PremiumReadingEntry(CategoryName, no.ToString(), $"第{no}ウェイブスペル・{t.Name}の波",
                $"{t.Name}の波は、13日間をかけて「{t.Keyword}」のテーマを深めていく期間です。この波では、{t.Strength}が引き出されやすく、1日目に掲げた目的を13日目まで見届ける意識が実りにつながります。一方で{t.Caution}時期でもあるため、波の半ばの7日目前後で一度立ち止まり、歩みを確かめ直してください。"));
        }
        return list;
    }

    /// <summary>Must stay above Index, because static fields initialize in textual order.</summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
