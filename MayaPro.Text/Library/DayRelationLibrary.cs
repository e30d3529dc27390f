/*
 * Holds the eleven readings on how a day's kin relates to one's birth kin, one entry for each
 * relation kind, and looks them up by that kind's key. The entries are built once, when the class
 * is first used. Entries returns that list, and Find and FindByRelation both search an ordinal
 * dictionary over the same entries, so a lookup returns the very object that Entries lists. A
 * relation kind with no entry returns null, and so does a key that differs only in case.
 */
using MayaPro.Core;

namespace MayaPro.Text.Library;

/// <summary>
/// [Premium] 日運の関係種別ライブラリ。
/// 1 日ずつの関係種別キーで引く。
/// </summary>
public static class DayRelationLibrary
{
    /// <summary>
    /// Constant written into the Category of every entry below, so these readings stay apart from
    /// other categories once PremiumReadingLibrary merges them.
    /// </summary>
    public const string CategoryName = "日運の関係種別";

    /// <summary>関係種別をキーとする: SameKin / Antipode / Occult / Guide / Analog / SameSeal / SameTone / ComplementTone / SameColor / SameWavespell / None。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>関係種別キーから 1 件返す。未収録なら null。</summary>
    public static PremiumReadingEntry? Find(string key) =>
        Index.TryGetValue(key, out var entry) ? entry : null;

    /// <summary>関係種別キーから 1 件返す（<see cref="Find"/> と同じ）。</summary>
    public static PremiumReadingEntry? FindByRelation(string relationName) =>
        Find(relationName);

    /// <summary>
    /// The capacity of 11 matches the number of entries listed, and changing the count only affects
    /// the first allocation. Each key must be spelled exactly as the relation name a caller passes
    /// to Find, because matching is ordinal. "None" is itself a key, so a day with no relation
    /// still gets a reading instead of null.
    /// </summary>
    private static List<PremiumReadingEntry> BuildEntries() => new(11)
    {
        new PremiumReadingEntry(CategoryName, "SameKin", "同じキンの日",
            "当日のキンが出生キンとまったく同じ日は、260日に一度だけ巡ってくる、自分自身の日です。紋章も音も重なるため、持ち前の性質が普段より強く表に出やすいと読みます。自分らしさを素直に表現する機会として、好きなことへ時間を使ったり、これまでの歩みを振り返ったりするのに向いています。一方、長所と同じ強さで、苦手な面も目立ちやすくなります。気づいた癖や感情は、責めずに観察するつもりで受け止めてください。大きな決断よりも、自分の軸を点検する日として過ごすと穏やかです。夜は、今日の自分の言動を一行だけ書き留めて、次の巡りまでの目印にしてください。手帳に印を付けて、巡るたびに自分の変化を比べる楽しみを持つのもおすすめです。去年の自分と見比べると、成長した点と変わらない芯の両方が見えてきます。"),

        new PremiumReadingEntry(CategoryName, "Antipode", "反対のキンの日",
            "当日のキンが出生キンの反対にあたる日は、普段の自分と正反対の視点に出会いやすい日です。考え方や好みの違う人とのやりとり、いつもと違う手順で進める作業が、新鮮な刺激になります。戸惑いや違和感があっても、足りない部分を補ってくれる合図と受け止めると、視野が広がります。いつもの判断が揺らぎやすい日なので、重要な決定は一晩おいて確かめると安心です。日常の習慣をあえて一つ変えてみる、普段選ばない選択肢に触れてみるなど、小さな冒険が成長につながります。夜は、今日出会った違いの中から、取り入れたい点を一つ選んでみましょう。反対の立場の人が身近にいるなら、今日はその人の意見をじっくり聞いてみるのも向いています。自分の中にある二つの極を、どちらも大切な資質として認めると、バランスが整います。"),

        new PremiumReadingEntry(CategoryName, "Occult", "神秘のキンの日",
            "当日のキンが出生キンの神秘にあたる日は、目に見えにくい深い部分で響き合う、静かな日です。ふとした直感、懐かしい感覚、偶然の一致が増えやすく、自分の内側の声が聞こえやすくなります。慌ただしく予定を詰めるより、ひとりの時間や静かな場所で、心に浮かぶ言葉を拾うと実りがあります。出会いが印象的に感じられる場合も、意味づけを急がず、ゆっくり育てる姿勢が合います。夢や気づきは、思いついたその場でメモに残しておきましょう。夜は照明を少し落とし、今日の不思議な出来事を静かに振り返ってみてください。神秘の日の印象は、数日後に意味が見えてくることがあります。出来事の細部を日付とともに残して静かに積み重ねると、自分だけの気づきの地図が育っていきます。"),

        new PremiumReadingEntry(CategoryName, "Guide", "ガイドのキンの日",
            "当日のキンが出生キンのガイドにあたる日は、迷いに対して導きの視点を得やすい日です。信頼できる人の助言や、読んだ文章の一節、ふとした気づきが、次の一歩を照らしてくれる可能性があります。気になっていた相談事があれば、今日のうちに話してみるのに向いています。導きは押しつけられるものではなく、自分が受け取る準備を整えたときに届くものです。素直に耳を傾ける姿勢で過ごしましょう。教わったことは、夜に一行でメモして、小さな行動へ移すと定着します。支えを受け取った分、いつか誰かを導く力にもなります。もし今日、導く立場になる場面があれば、答えを渡すより、相手が気づく問いを置くつもりで関わってください。ガイドの関係は、受け取ることと手渡すことが巡るときに深まります。"),

        new PremiumReadingEntry(CategoryName, "Analog", "類似のキンの日",
            "当日のキンが出生キンの類似にあたる日は、自分らしさを自然に出しやすい、心地よい日です。同じ音を持つ似た志向のキンが巡るため、考えや行動がかみ合い、思ったとおりに運びやすいでしょう。気の合う人との交流や、得意なことに取り組む時間が、安心感と手応えを与えてくれます。ただし、居心地のよさに浸りすぎると、視野が狭まる場合があります。意識して一つ、普段と違う意見や情報にも触れてみてください。似た者どうしの盲点を知ることが、この日の学びです。夜は、今日うまく働いた自分の強みを書き留めておきましょう。同じ音を持つキンの日は、取りかかりのリズムが整いやすいので、後回しにしていた作業を進める日にもできます。得意な分野を人に教えると、理解がさらに深まります。"),

        new PremiumReadingEntry(CategoryName, "SameSeal", "同じ紋章の日",
            "当日のキンが出生キンと同じ紋章である日は、自分の持ち味がくっきり表れる日です。音が違うため、同じ性質の別の表れ方を体験できるといえます。得意な力を発揮しやすく、自分の長所を再確認する好機です。いつもの自分を活かして役割を果たすと、手応えと満足感が得られます。力が入りすぎる傾向もあるため、休息や深呼吸を意識して挟んでください。紋章の注意点が顔を出しそうなときは、早めに気づいて整えることができます。夜は、今日の紋章らしい行動を振り返り、次に活かせる点を一つ見つけておきましょう。紋章の名前を声に出して唱え、そのキーワードに沿った小さな行動を一つ選ぶと、持ち味が整います。自分の強みと注意点を、同じ手帳の頁に並べておくのも役立ちます。"),

        new PremiumReadingEntry(CategoryName, "SameTone", "同じ音の日",
            "当日のキンが出生キンと同じ音の日は、物事の進め方やリズムが自分の感覚とよく合う日です。波の中での位置が同じなので、時間の感じ方や、取りかかるタイミングが自然に噛み合います。紋章が違えば、得意分野や表現の形はそれぞれですが、歩調が合う心地よさは変わりません。普段の自分のペースを大切にし、慣れた段取りで進めると、気持ちよく一日を終えられます。同じ音を持つ人との交流も、共通のリズムを実感できる機会になります。夜は、今日の歩調が合った場面を思い出し、明日の予定に活かしてみましょう。波の中での位置を意識して、始める日か、仕上げる日か、見直す日かを考えてみてください。自分のリズムに合う作業を選ぶと、少ない労力で物事が進みます。"),

        new PremiumReadingEntry(CategoryName, "ComplementTone", "補完の音の日",
            "当日のキンが出生キンと補完の音にあたる日は、足りない部分を埋めるような、整った流れを感じやすい日です。二つの音を足すと14になる関係で、自分のリズムとは違うテンポが、バランスを与えてくれます。得意不得意が補われる半面、考え方の速さは普段と違うかもしれません。急ぎ足の人とも、ゆっくり進める人とも、違いを面白がって関わってみてください。役割を分担して進めると、力が最大限に活きます。夜は、今日自分に欠けていた視点と、それを補ってくれたものを書き出してみましょう。補完の関係は、誰かと力を合わせる場面で特に活きます。苦手な作業を得意な人に頼み、代わりに自分の得意を差し出す交換を意識すると、一日が滑らかに流れます。"),

        new PremiumReadingEntry(CategoryName, "SameColor", "同じ色の日",
            "当日のキンが出生キンと同じ色の日は、物事の捉え方や雰囲気に通じるものを感じる、穏やかな日です。色が同じ紋章どうしは基調が共通するため、根底の感覚が自然となじみます。紋章や音が違えば表れ方は異なりますが、安心感のある流れに身を任せやすいでしょう。自分と同じ色の持ち味、たとえば赤なら行動、白なら整える力といった基調を意識して過ごすと、力が整います。無理に新しいことへ挑まず、慣れた場所で丁寧に過ごすのも向いています。夜は、今日の気持ちの落ち着きを確かめ、明日へ静かにつなぎましょう。その色の基調に沿った環境を整えると助けになります。赤なら体を動かし、白なら整理整頓、青なら静かな時間、黄なら学びや振り返りを少し取り入れてみてください。"),

        new PremiumReadingEntry(CategoryName, "SameWavespell", "同じウェイブスペルの日",
            "当日のキンが出生キンと同じウェイブスペルの日は、生まれた13日間の波の中に、もう一度帰ってくるような日です。同じ主題を共有するため、自分の人生のテーマを思い出させる出来事が訪れやすいでしょう。波の中での位置が違うので、役割やタイミングの違いに気づくことが、この日の学びです。生まれた頃の自分、あるいは原点の気持ちを振り返る時間を持つと、方向性が整います。昔の写真や日記を眺めるのも、波のつながりを感じる助けになります。夜は、自分の波の主題が今の暮らしにどう息づいているかを書き出してみましょう。波の主題の紋章に関わる言葉や色、場所を、ほんの少し生活に取り入れてみてください。原点に触れる小さな行為が、日々の芯を静かに支えてくれます。"),

        new PremiumReadingEntry(CategoryName, "None", "特別な関係のない日",
            "当日のキンが、出生キンのオラクルや紋章、音、色、波のいずれにも直接の関わりを持たない日は、特別な引力や制約が少ない、平常の日です。追い風も向かい風も強くないため、自分のペースで物事を進めやすく、先入観なく選べる自由があります。普段の積み重ねが、そのまま結果に表れやすい日ともいえます。特別な出来事を期待しすぎず、足元の用事を一つずつ丁寧に片づけてください。日課や基本の習慣が、静かな安定を生みます。夜は、何も特別でなかった今日の平穏を、ありがたいものとして味わってみましょう。新鮮な気持ちで選べる、自由な日でもあります。普段なら選ばない道を一本だけ歩く、読まないジャンルの本を開くなど、小さな寄り道を楽しんでください。"),
    };

    /// <summary>
    /// Static fields initialize in textual order, so All must stay above Index. If Index came
    /// first, ToDictionary would receive a null All and the type would fail to initialize.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();
    /// <summary>
    /// Maps Key to entry with case-sensitive ordinal comparison, so Find("SameKin") finds its entry
    /// and Find("samekin") returns null. ToDictionary throws on a repeated key, so two entries
    /// sharing a key would make every member of this class throw TypeInitializationException on
    /// first use. A null key passed to Find makes TryGetValue throw ArgumentNullException rather
    /// than return null.
    /// </summary>
    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
