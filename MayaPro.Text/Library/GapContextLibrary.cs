/*
 * Holds twelve readings about the black kin, one for each pairing of a setting (birth, year, day,
 * compat) with an angle (mind, daily, people). Each key joins the two with a bar, such as
 * "year|people". A lookup can use that full key or pass the two parts, which the two-argument Find
 * joins before the same dictionary lookup. The entries are built once at first use, and the index
 * points into that same list.
 */
using MayaPro.Core;

namespace MayaPro.Text.Library;

/// <summary>[Premium] 黒キンの文脈 × 切り口 のライブラリ。</summary>
public static class GapContextLibrary
{
    /// <summary>
    /// Category label written into all twelve entries, which keeps them apart from other categories
    /// in the merged premium list.
    /// </summary>
    public const string CategoryName = "黒キンの文脈";

    /// <summary>
    /// The four setting names that begin every key, in the same order as the entry groups below.
    /// Neither BuildEntries nor Find reads this list, so adding a name here creates no entries.
    /// </summary>
    public static readonly IReadOnlyList<string> Contexts = ["birth", "year", "day", "compat"];
    /// <summary>
    /// The three angle names that end every key. Within each setting group, the entries follow this
    /// order.
    /// </summary>
    public static readonly IReadOnlyList<string> Angles = ["mind", "daily", "people"];

    /// <summary>
    /// Returns the list built once at type initialization: birth, year, day, then compat, each with
    /// mind, daily and people.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Exact, case-sensitive lookup by full key. "day|mind" finds its entry, while "Day|mind",
    /// "day| mind" and any unknown key return null.
    /// </summary>
    public static PremiumReadingEntry? Find(string key) =>
        Index.TryGetValue(key, out var e) ? e : null;
    /// <summary>
    /// Joins the two parts with a bar and hands off to the one-argument Find, so Find("compat",
    /// "daily") looks up "compat|daily". The parts are not checked against Contexts or Angles, and
    /// an unknown pair just returns null. A null part is joined as empty, so Find(null, "mind")
    /// searches for "|mind" and returns null.
    /// </summary>
    public static PremiumReadingEntry? Find(string context, string angle) =>
        Find(context + "|" + angle);

    /// <summary>
    /// The capacity of 12 is four settings times three angles. Keys are written out by hand rather
    /// than built from Contexts and Angles, so a new setting or angle needs its own entries here,
    /// in the same bar format, before Find can reach them.
    /// </summary>
    private static List<PremiumReadingEntry> BuildEntries() => new(12)
    {
        // 文脈「生まれた」× 3
        new PremiumReadingEntry(CategoryName, "birth|mind", "黒キン（出生）の心の持ち方",
            "出生キンが黒キンである方は、感受性の高さと独自の視点を、人生の大切な資質として持ちやすいと読みます。心の持ち方としては、周囲との感じ方の違いを欠点と受け止めず、自分だけのセンサーの働きとして認めることが出発点です。理解されにくいと感じる場面があっても、それは個性の表れにすぎません。気持ちが高ぶったときや沈んだときは、感じたままを紙に書き出し、一日置いて読み返すと、冷静に整理できます。自分の感覚を信じながら、状況に合わせて柔軟に調整する姿勢が、この資質を長所として育てます。違いを抱えたまま歩く自分に、ときどき労いの言葉をかけてあげてください。迷いの中にいる夜は、これまでに自分の感性が役立った場面を三つ思い出してみてください。感覚が味方になった記憶が増えるほど、揺らぎへの不安は穏やかに薄れていきます。"),

        new PremiumReadingEntry(CategoryName, "birth|daily", "黒キン（出生）の日々の過ごし方",
            "出生キンが黒キンの方は、日々の暮らしの中でも、刺激や空気の変化に敏感に反応しやすい傾向があります。過ごし方の工夫としては、朝夕に静かな時間を決めて、感覚を休ませる習慣が役立ちます。人混みや騒音が続いた日は、帰宅後に部屋の照明を落とし、温かい飲み物でゆっくり過ごすと整います。好きな音や香り、触り心地のよい物を身近に置くのも効果的です。睡眠の質を守ることを最優先にして、予定を詰めすぎない余白を確保してください。自分に合う生活のリズムが見つかると、鋭い感性が穏やかな強みに変わっていきます。通勤路や休憩場所など、一日の中に自分が落ち着ける居場所を一つ見つけておくと、急な疲れにも対処できます。季節の変わり目は、特に早めに生活を軽くしてください。"),

        new PremiumReadingEntry(CategoryName, "birth|people", "黒キン（出生）の人との関わり",
            "出生キンが黒キンの方は、人との関わりでも、相手の気持ちや場の空気を深く感じ取る傾向があります。この資質は、人の悩みに寄り添う力として活きる一方、周囲の感情を受け取りすぎて疲れる原因にもなります。距離の取り方を自分で決められるよう、一人になれる時間を事前に確保しておくと安心です。信頼できる相手には、感じていることを少しずつ言葉にして共有してみてください。理解者が一人でもいると、独自の視点は孤立ではなく個性として受け入れられやすくなります。無理に大勢と合わせず、深く付き合える少数の縁を大切にする姿勢も、この資質に合っています。新しい出会いの場では、最初から深く関わろうとせず、少しずつ距離を縮める速度が合います。会話の後に感じた疲れや温かさを、その人との相性のヒントとして記録するのも一案です。"),

        // 文脈「年回り」× 3
        new PremiumReadingEntry(CategoryName, "year|mind", "黒キン（年回り）の心の持ち方",
            "年回りのキンが黒キンにあたる年は、内面の動きが大きくなりやすい一年と読みます。心の持ち方としては、変化や揺れを悪いことと捉えず、気づきを得るための機会として受け止めるのが出発点です。思いがけない感情や考えが浮かんでも、無理に打ち消さず、まず観察してください。日記やメモに書き出すと、頭の中が整います。この年の揺らぎは、これまで意識してこなかった願いや違和感を知らせてくれる場合があります。大きな決断を急がず、半年ほど眺めたうえで選ぶと、納得の深い答えに近づきます。誕生日の頃には、一年の気づきを一枚にまとめて振り返ってみましょう。揺れを感じる時期は、睡眠と食事のリズムを守ることが、気持ちの錨になります。黒キンの年が過ぎたあとに振り返ると、この年の気づきが次の歩みの確かな土台だったと分かります。"),

        new PremiumReadingEntry(CategoryName, "year|daily", "黒キン（年回り）の日々の過ごし方",
            "年回りのキンが黒キンの年は、日々の暮らしの中でも、普段より感覚が研ぎ澄まされる場面があります。過ごし方としては、予定を詰め込みすぎず、休息や静かな時間を意識して多めに取ることがおすすめです。体と心の声に耳を傾け、疲れの兆しを感じたら早めに休む習慣をつけてください。新しい環境や習慣を始めるときも、一度に多くを変えず、段階を踏むと負担が少なくなります。散歩や入浴、深呼吸のような単純な行為が、気持ちの落ち着きを助けます。季節ごとに今年の過ごし方を見直す日を決めておくと、揺れが穏やかに整います。一年を通して、三か月ごとに自分の疲れ具合を点検する日を決めておくと、無理が溜まる前に気づけます。好きな場所への小旅行や、静かな趣味の時間も、この年の良い栄養になります。"),

        new PremiumReadingEntry(CategoryName, "year|people", "黒キン（年回り）の人との関わり",
            "年回りのキンが黒キンの年は、人との関わりの中で、普段より相手の言葉や空気を深く感じやすい一年です。関係の見直しや、新しい出会いの意味づけが起こることがありますが、結論を急がないことが大切です。距離を置きたい気持ちが生まれたら、断絶ではなく、ほどよい間合いの調整と捉えてください。信頼できる人には、今年の気づきや揺れを少しずつ共有すると、孤独感が和らぎます。無理に付き合いを増やさず、心地よく関われる相手を大切にする一年です。感謝を伝える機会は積極的に作り、自分の感じ方を理解してくれる人への信頼を、静かに深めていきましょう。人間関係で迷う場面では、相手の反応よりも、自分が心地よいと感じる距離を基準にしてください。誰かの助言を受けるときも、最終的な選択は自分の感覚で確かめて決めると納得できます。"),

        // 文脈「本日」× 3
        new PremiumReadingEntry(CategoryName, "day|mind", "黒キン（日運）の心の持ち方",
            "黒キンの日は、普段より感受性が高まり、心が動きやすい日と読みます。心の持ち方としては、気持ちの揺れを抑え込まず、今日は敏感な日だと自分に伝えておくことが助けになります。いつもなら流せる言葉に引っかかったり、ふと涙が出たりしても、それは感覚が冴えている証と受け止めてください。大きな判断や強い意思表示は、翌日に回すと落ち着いて選べます。ひらめきや気づきが訪れたら、その場で一言メモに残しておきましょう。静かに内側を見つめる日として過ごすと、後から大切な手がかりとなって、日々の選択を支えてくれます。気持ちが揺れた理由は、深追いせず、天気のようなものと捉えると楽になります。夕方に温かい飲み物を用意し、ひと息つく時間を作るだけでも、心が静かに整います。"),

        new PremiumReadingEntry(CategoryName, "day|daily", "黒キン（日運）の日々の過ごし方",
            "黒キンの日は、一日の過ごし方を普段より少し軽めに設計すると整います。予定を詰め込まず、移動や会議の合間に短い休憩を挟んでください。刺激の強い情報や、騒がしい場所を長時間避けると、疲れが残りにくくなります。食事は温かいものをゆっくり取り、早めの就寝を心がけましょう。直感が働きやすい日なので、散歩や掃除など、体を動かしながら考える時間も向いています。完璧に過ごそうとせず、今日は余白を大事にする日と決めておくと、心が楽になります。夕方には、一日の終わりに向けて予定を一つ減らす決断も、立派な調整です。どうしても予定が多い日は、最も大切な一つを決め、他は余力で対応する順番にしてください。移動中は音楽や景色に意識を向け、頭を休ませる時間を意識的に作ると安心です。"),

        new PremiumReadingEntry(CategoryName, "day|people", "黒キン（日運）の人との関わり",
            "黒キンの日は、人との会話や空気を、普段より繊細に感じ取る日です。相手の言葉の裏にある気持ちが見えすぎて、疲れる場合もあります。大切な相談や話し合いは、可能なら別の日に回すか、短時間で区切ると安心です。どうしても会う必要がある場合は、聞き役に回り、結論を急がないでください。自分から気持ちを伝えるときは、短く穏やかな言葉を選ぶと、誤解が生まれにくくなります。ひとりの時間を後で確保することを決めておくと、人付き合いの疲れが翌日に残りません。感じ取った相手の様子は、決めつけず、次に会う日の気配りの材料にとどめましょう。感情が高ぶったやりとりがあった場合は、返信を急がず、翌朝に読み返してから対応すると、落ち着いた言葉が選べます。信頼できる相手には、今日は敏感な日だと一言伝えておくのも助けになります。"),

        // 文脈「相性」× 3
        new PremiumReadingEntry(CategoryName, "compat|mind", "黒キン（相性）の心の持ち方",
            "お二人のどちらかの出生キンが黒キンである場合、気持ちの感じ方や反応の深さに違いが出やすいと読みます。心の持ち方としては、感受性の高い側の反応を大げさと決めつけず、その人の持ち味として尊重する姿勢が土台になります。感じ取る側も、感じたことを責める材料にせず、素直な気持ちの共有として伝えると、関係が穏やかに保たれます。違いを知ることは、理解を深める入口です。互いの感じ方を尋ね合う時間を持つと、安心感が育ちます。どちらが正しいかを決めるのではなく、二人の感じ方の組み合わせを楽しむ気持ちで向き合ってください。感じ方の違いで行き違いが生じたときは、その場で結論を出さず、お互いが落ち着いてから話し直す約束をしておくと、関係が深まります。小さな共感の言葉が、大きな安心につながります。"),

        new PremiumReadingEntry(CategoryName, "compat|daily", "黒キン（相性）の日々の過ごし方",
            "お二人のどちらかの出生キンが黒キンである場合、日々の過ごし方でも、刺激に対する疲れ方や休み方に違いが現れやすい傾向があります。一緒に過ごす時間では、予定を詰め込みすぎず、休憩を挟むペースをあらかじめ相談しておくと快適です。静かに過ごす時間と、にぎやかに過ごす時間の配分を、二人で決めておくのもよい方法です。相手が疲れて見えるときは、理由を聞き出すより、そっと休める環境を整えるだけで十分に伝わります。暮らしのリズムを共有する小さな工夫が、関係を長く心地よく保つ土台になっていきます。旅行や外出の計画も、余白を残すと安心です。一緒に食事をする時間や、眠る前の会話など、毎日の小さな習慣を共有すると、感受性の違いを自然に補い合えます。疲れた日は、無理に会話を続けず、静かに並んで過ごす選択も温かな思いやりです。"),

        new PremiumReadingEntry(CategoryName, "compat|people", "黒キン（相性）の人との関わり",
            "お二人のどちらかの出生キンが黒キンである場合、周囲の人との関わり方や、外での過ごし方に違いが出ることがあります。感受性の高い側は、人付き合いのあとに一人の時間を必要とする場合があり、もう一方はそれを自然に受け入れる配慮が助けになります。集まりに参加する際は、途中で抜けてよい合図を決めておくと安心です。二人だけの場面では、気持ちを言葉にして伝え合い、誤解を溜めないようにしましょう。互いの距離感を尊重する姿勢が、信頼を深めます。第三者との関わりで疲れた日こそ、二人の穏やかな会話が支えになります。友人や家族との集まりの前後に、二人だけの短い時間を確保しておくと、気持ちが整います。互いの様子を気にかけすぎず、それぞれの感じ方を信じて見守る距離感が、長く続く信頼につながります。"),
    };

    /// <summary>
    /// Must stay above Index, because static fields initialize in textual order. If the order were
    /// swapped, Index would be built from a null list and the class could not initialize.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();
    /// <summary>
    /// Ordinal dictionary keyed by Key. If a second entry reuses an existing key, ToDictionary
    /// throws, and the class then fails on first use of any member.
    /// </summary>
    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
