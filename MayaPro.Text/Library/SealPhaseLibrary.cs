/*
 * Holds one reading for each pairing of a seal number (1 to 20) with one of the four tone phases,
 * 80 entries in all. Keys join the two with a bar, such as "9|ten". The phase keys stand for the
 * phases of the thirteen tones: "ki" = 起, "sho" = 承, "ten" = 転, "ketsu" = 結. Each body sets the
 * seal's phrases from SealReadingTraits into the phase's sentence frame. The entries are built once
 * at first use, and the index points into that same list.
 */
namespace MayaPro.Text.Library;

/// <summary>
/// [Premium] 紋章（1〜20）× 音の段階のライブラリ。キーは "{紋章番号}|{段階}"、段階は
/// ki（起）・sho（承）・ten（転）・ketsu（結）。見出しは「赤い龍×起（はじまりの段階）」の形。
/// </summary>
public static class SealPhaseLibrary
{
    /// <summary>Category label written into all 80 entries.</summary>
    public const string CategoryName = "紋章×音の段階";

    /// <summary>
    /// The phase keys that end every key, in 起承転結 order, which is also the order the entries
    /// of one seal follow. BuildEntries reads this list.
    /// </summary>
    public static readonly IReadOnlyList<string> Phases = ["ki", "sho", "ten", "ketsu"];

    /// <summary>Seal 1's four phases first, then seal 2's, up to seal 20.</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Exact, case-sensitive lookup; Find(9, "ten") looks up "9|ten". A phase given as 転 or an
    /// unknown seal number gives null.
    /// </summary>
    public static PremiumReadingEntry? Find(int sealNo, string phaseKey) =>
        Index.TryGetValue(MakeKey(sealNo, phaseKey), out var e) ? e : null;

    /// <summary>"{sealNo}|{phaseKey}" with the number unpadded, so seal 3 gives "3|ki".</summary>
    public static string MakeKey(int sealNo, string phaseKey) => $"{sealNo}|{phaseKey}";

    /// <summary>段階の見出し（タイトルの「×」の後ろ）。</summary>
    private static string PhaseLabel(string phaseKey) => phaseKey switch
    {
        "ki" => "起（はじまりの段階）",
        "sho" => "承（育てる段階）",
        "ten" => "転（変化の段階）",
        _ => "結（まとめの段階）",
    };

    private static string Body(SealReadingTraits.Traits t, string phaseKey) => phaseKey switch
    {
        "ki" => $"起の段階の{t.Name}は、「{t.Keyword}」の芽が動き始める働きを示します。{t.Strength}を、新しく始めることに向けてみてください。まだ形が見えなくても、最初の一歩を小さく踏み出すことが、この段階の鍵になります。",
        "sho" => $"承の段階の{t.Name}は、始めたことを育て、根を張らせる力として働きます。{t.Strength}を日々の積み重ねに注ぐと、手応えが少しずつ増していきます。{t.Caution}時期でもあるので、自分のペースを守ることを意識してください。",
        "ten" => $"転の段階の{t.Name}は、「{t.Keyword}」の持ち味が変化の中で試される働きを示します。予定どおりに進まない場面でも、{t.Strength}が新しい道を開く手がかりになります。{t.Caution}ときこそ、視点を変えて状況を眺め直してください。",
        _ => $"結の段階の{t.Name}は、これまでの歩みを実りとしてまとめる力になります。{t.Strength}が形にした成果を振り返り、周りの人と分かち合ってください。まとめを終えたところに、次の「{t.Keyword}」の種が残ります。",
    };

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>(80);
        for (var sealNo = 1; sealNo <= 20; sealNo++)
        {
            var t = SealReadingTraits.Seals[sealNo - 1];
            foreach (var phase in Phases)
            {
                list.Add(new PremiumReadingEntry(CategoryName, MakeKey(sealNo, phase),
                    $"{t.Name}×{PhaseLabel(phase)}", Body(t, phase)));
            }
        }
        return list;
    }

    /// <summary>Must stay above Index, because static fields initialize in textual order.</summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
