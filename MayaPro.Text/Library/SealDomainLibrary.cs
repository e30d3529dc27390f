/*
 * Holds one reading for each pairing of a seal number (1 to 20) with a field of life, 140 entries
 * in all. Keys join the two with a bar, such as "7|love". The fields are the six MayaThemes keys
 * (overall, love, work, relation, money, health) and "purpose" (人生の目的). Each body sets the
 * seal's phrases from SealReadingTraits into the field's sentence frame. The entries are built once
 * at first use, and the index points into that same list.
 */
namespace MayaPro.Text.Library;

/// <summary>
/// [Premium] 紋章（1〜20）× 分野のライブラリ。キーは "{紋章番号}|{分野}"、分野は
/// overall・love・work・relation・money・health（MayaThemes のキー）と purpose（人生の目的）。
/// 見出しは「赤い龍×総合」の形。
/// </summary>
public static class SealDomainLibrary
{
    /// <summary>Category label written into all 140 entries.</summary>
    public const string CategoryName = "紋章×分野";

    /// <summary>
    /// The field keys that end every key, in the order the entries of one seal follow. BuildEntries
    /// reads this list, so every field here has an entry for every seal.
    /// </summary>
    public static readonly IReadOnlyList<string> Fields =
        ["overall", "love", "work", "relation", "money", "health", "purpose"];

    /// <summary>Seal 1's seven fields first, then seal 2's, up to seal 20.</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Exact, case-sensitive lookup; Find(3, "money") looks up "3|money". An unknown seal number or
    /// field gives null.
    /// </summary>
    public static PremiumReadingEntry? Find(int sealNo, string field) =>
        Index.TryGetValue(MakeKey(sealNo, field), out var e) ? e : null;

    /// <summary>"{sealNo}|{field}" with the number unpadded, so seal 3 gives "3|love".</summary>
    public static string MakeKey(int sealNo, string field) => $"{sealNo}|{field}";

    /// <summary>分野の見出し（タイトルの「×」の後ろ）。</summary>
    private static string FieldLabel(string field) => field switch
    {
        "overall" => "総合",
        "love" => "恋愛",
        "work" => "仕事",
        "relation" => "対人",
        "money" => "金運",
        "health" => "健康",
        _ => "人生の目的",
    };

    private static string Body(SealReadingTraits.Traits t, string field) => field switch
    {
        "overall" => $"{t.Name}の総合的なテーマは「{t.Keyword}」です。{t.Strength}が、人生のさまざまな場面で支えになります。反面、{t.Caution}ので、ときどき立ち止まって自分の状態を確かめると流れが整います。",
        "love" => $"{t.Name}の恋愛・結婚では、{t.Strength}が相手を包む魅力として表れます。親しくなるほど{t.Caution}傾向も出てくるため、思いを言葉にして確かめ合う習慣が関係を支えます。「{t.Keyword}」を二人で分かち合う意識を持つと、縁がいっそう深まります。",
        "work" => $"{t.Name}の仕事運は、{t.Strength}を活かせる持ち場で大きく伸びます。「{t.Keyword}」にかかわる役割を任されたときこそ、本領が発揮されるでしょう。{t.Caution}点は、段取りと分担を先に決めておくと補えます。",
        "relation" => $"{t.Name}の対人関係では、{t.Strength}が人を惹きつけ、信頼の輪を広げます。ただ、{t.Caution}ため、近しい相手ほど距離の取り方をその都度整えてください。相手の持ち味を認める一言が、関係を長く温めます。",
        "money" => $"{t.Name}の金運は、「{t.Keyword}」を大切にするお金の使い方で育ちます。{t.Strength}を磨く学びや経験への出費は、時間をかけて実りを返してくれます。気持ちが揺れているときの買い物は一晩置いて見直すと、流れが安定します。",
        "health" => $"{t.Name}の健康面では、{t.Caution}点に気をつけたいところです。{t.Strength}を長く保つためにも、睡眠と食事のリズムを整え、休む時間を先に予定へ入れてください。「{t.Keyword}」を感じられる趣味や活動は、気力の回復にもつながります。",
        _ => $"{t.Name}の人生の目的は、{t.Purpose}ことにあると読めます。{t.Strength}は、その目的のために授かった力です。迷ったときは、いまの選択がこの目的に近づくものかを問いかけてみてください。",
    };

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>(140);
        for (var sealNo = 1; sealNo <= 20; sealNo++)
        {
            var t = SealReadingTraits.Seals[sealNo - 1];
            foreach (var field in Fields)
            {
                list.Add(new PremiumReadingEntry(CategoryName, MakeKey(sealNo, field),
                    $"{t.Name}×{FieldLabel(field)}", Body(t, field)));
            }
        }
        return list;
    }

    /// <summary>Must stay above Index, because static fields initialize in textual order.</summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
