/*
 * Holds one reading for each pairing of a year tone (1 to 13) with a stage of life, 65 entries in
 * all. Keys join the two with a bar, such as "5|prime". A stage is read from the tone of the year
 * kin at the age the stage begins. The five stages group the 13-year blocks of the lifetime table
 * (0–12, 13–25, 26–38, 39–51, 52–64, 65–77, 78–90, 91–104) by the age a block starts at:
 *   "child"  幼少期        0–12   (block 1)
 *   "youth"  青年期        13–25  (block 2)
 *   "prime"  壮年期        26–51  (blocks 3–4)
 *   "return" 二巡目の始まり 52–64  (block 5; at 52 the year kin is the birth kin again)
 *   "elder"  円熟期        65 and over (blocks 6–8)
 * Each body sets the tone's phrases into the stage's sentence frame. The entries are built once at
 * first use, and the index points into that same list.
 */
namespace MayaPro.Text.Library;

/// <summary>
/// [Premium] 年回りの音（1〜13）× 人生段階のライブラリ。キーは "{音の番号}|{段階}"。
/// 段階は区切りの開始齢で決める：child（幼少期・0〜12歳）、youth（青年期・13〜25歳）、
/// prime（壮年期・26〜51歳）、return（二巡目の始まり・52〜64歳）、elder（円熟期・65歳〜）。
/// 音は、その段階が始まる年齢の年回りのキンの音。見出しは「音5・倍音×壮年期」の形。
/// </summary>
public static class ToneStageLibrary
{
    /// <summary>Category label written into all 65 entries.</summary>
    public const string CategoryName = "年回り音×人生段階";

    /// <summary>
    /// The stage keys that end every key, youngest first, which is also the order the entries of
    /// one tone follow. BuildEntries reads this list.
    /// </summary>
    public static readonly IReadOnlyList<string> Stages = ["child", "youth", "prime", "return", "elder"];

    /// <summary>Tone 1's five stages first, then tone 2's, up to tone 13.</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Exact, case-sensitive lookup; Find(5, "prime") looks up "5|prime". An unknown tone or stage
    /// gives null.
    /// </summary>
    public static PremiumReadingEntry? Find(int toneNo, string stage) =>
        Index.TryGetValue(MakeKey(toneNo, stage), out var e) ? e : null;

    /// <summary>"{toneNo}|{stage}" with the number unpadded, so tone 3 gives "3|youth".</summary>
    public static string MakeKey(int toneNo, string stage) => $"{toneNo}|{stage}";

    /// <summary>Tone n is at index n − 1: name, keyword, and a clause that reads before こと.</summary>
    private static readonly (string Name, string Keyword, string Action)[] Tones =
    [
        ("磁気", "目的", "目的を一つに定め、人や機会を引き寄せる"),
        ("月", "挑戦", "迷いや壁と向き合い、自分で選び取る"),
        ("電気", "奉仕", "人の役に立つために動き、縁を広げる"),
        ("自己存在", "形", "思いを形にし、足場を固める"),
        ("倍音", "輝き", "力を集め、自分の中心に立って輝く"),
        ("律動", "平等", "暮らしのリズムを整え、釣り合いを保つ"),
        ("共振", "調律", "内なる声に耳を澄ませ、本心と行動をそろえる"),
        ("銀河", "調和", "言葉と行いを一致させ、信頼を育てる"),
        ("太陽", "意図", "意図を一点に絞り、力を注ぎ込む"),
        ("惑星", "顕現", "育ててきたものを目に見える形にする"),
        ("スペクトル", "解放", "不要なものを手放し、身軽になる"),
        ("水晶", "協力", "仲間と力を合わせ、実りを分かち合う"),
        ("宇宙", "超越", "経験を高い視点から見つめ、次へ橋をかける"),
    ];

    /// <summary>段階の見出し（タイトルの「×」の後ろ）。</summary>
    private static string StageLabel(string stage) => stage switch
    {
        "child" => "幼少期",
        "youth" => "青年期",
        "prime" => "壮年期",
        "return" => "二巡目の始まり",
        _ => "円熟期",
    };

    private static string Body(int no, (string Name, string Keyword, string Action) t, string stage) => stage switch
    {
        "child" => $"幼少期を音{no}・{t.Name}の年回りから迎える方は、「{t.Keyword}」の感覚を遊びや学びの中で自然に身につけていきます。{t.Action}体験を周りの大人が温かく見守ると、のちの人生の土台が育ちます。",
        "youth" => $"青年期が音{no}・{t.Name}の年回りから始まる方は、「{t.Keyword}」をテーマに自分らしさを探していく時期を迎えます。{t.Action}経験を重ねるほど、進む道の輪郭がはっきりしてきます。",
        "prime" => $"壮年期を音{no}・{t.Name}の年回りから迎える方は、仕事や暮らしの中心で「{t.Keyword}」の力を試される時期に入ります。{t.Action}ことを意識すると、責任の重さが実りへと変わっていきます。",
        "return" => $"52歳で出生のキンに還り、二巡目の暦が音{no}・{t.Name}の年回りから始まります。一巡目で培った経験を「{t.Keyword}」の視点で見直し、{t.Action}ことが、新しい周期の軸になります。",
        _ => $"円熟期を音{no}・{t.Name}の年回りから迎える方は、これまでの歩みを「{t.Keyword}」の力で次の世代へ手渡していく時期です。{t.Action}姿勢が周りの人の支えとなり、穏やかな実りをもたらします。",
    };

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>(65);
        for (var toneNo = 1; toneNo <= 13; toneNo++)
        {
            var t = Tones[toneNo - 1];
            foreach (var stage in Stages)
            {
                list.Add(new PremiumReadingEntry(CategoryName, MakeKey(toneNo, stage),
                    $"音{toneNo}・{t.Name}×{StageLabel(stage)}", Body(toneNo, t, stage)));
            }
        }
        return list;
    }

    /// <summary>
    /// Must stay below Stages and Tones and above Index, because static fields initialize in
    /// textual order.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
