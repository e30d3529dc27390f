/*
 * Holds the sixteen fixed compatibility readings for every ordered pair of the four colours and
 * finds them by pair key. BuildEntries fills a list of sixteen once, on first use. All keeps that
 * list, and Index maps each entry's Key to it with ordinal comparison. Both Find overloads end in
 * one lookup in Index and return null when the pair is absent. Keys are directional: "red|white"
 * and "white|red" are separate entries with separate texts, so swapping the two colours changes
 * the result.
 */
namespace MayaPro.Text.Library;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 色×色の相性（自分の色 × 相手の色）。
///
/// 組み合わせのキーは「自分の色|相手の色」（例: "red|white"）。
/// </summary>
public static class ColorPairLibrary
{
    /// <summary>辞書の分類名。</summary>
    public const string CategoryName = "色×色の相性";

    /// <summary>色の名称（半角小文字）。</summary>
    public static readonly IReadOnlyList<string> Colors = ["red", "white", "blue", "yellow"];

    /// <summary>項目の一覧。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>組み合わせキー（"自分の色|相手の色"）から項目を引く。</summary>
    public static PremiumReadingEntry? Find(string key)
    {
        // Ordinal comparison means case and spacing must match exactly: "Red|white" or "red |
        // white" returns null. A null key makes TryGetValue throw ArgumentNullException.
        return Index.TryGetValue(key, out var entry) ? entry : null;
    }

    /// <summary>自分の色と相手の色から項目を引く。</summary>
    public static PremiumReadingEntry? Find(string fromColor, string toColor)
    {
        // Joins the two colours with "|" in the given order; for example, ("blue", "yellow")
        // becomes "blue|yellow". A null colour concatenates as an empty string, so ("red", null)
        // looks up "red|" and returns null rather than throwing.
        return Find(fromColor + "|" + toColor);
    }

    /// <summary>
    /// Entries are laid out with the own colour as the outer order and the other colour as the
    /// inner order, both following Colors. The slot of a pair is therefore 4 × own index + other
    /// index; for example, "blue|yellow" is 2 × 4 + 3 = 11.
    /// </summary>
    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>(16);
        // Same-colour pairs sit at slots 0, 5, 10 and 15 and carry a title naming both sides as
        // one pair. The other twelve titles read from the key's first colour.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "red|red",
            "赤と赤の紋章の組み合わせ",
            "赤と赤の組み合わせは、始まりと行動の基調を共有する二人です。物事を動かす勢いや、思い立ったらすぐ試す気質が重なるため、一緒にいると活力が高まり、新しい計画が次々に生まれやすいでしょう。互いの熱量が分かるので、説明しなくても通じ合う場面が多くなります。一方、二人とも急ぎやすいため、勢いが重なって休息や確認を忘れがちです。計画の途中で立ち止まり、疲れや無理がないかを確かめ合う時間を設けてください。役割を、始める人と見届ける人に交代で分けると、熱が長く保たれます。二人で小さな目標を決めて達成を祝う習慣を作ると、勢いが心地よい成果として積み重なります。ぶつかったときは、一晩おいてから話し直す約束が、熱を温かさに変えてくれます。"));
        // This pair and its mirror "white|red" at slot 4 are separate entries. Each ordered pair
        // appears exactly once, which the ToDictionary call below requires.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "red|white",
            "赤の紋章から見た白の紋章",
            "赤の側から見て相手が白の場合は、行動の赤と整えの白が出会う組み合わせです。赤の側は、白の相手の落ち着きや、言葉の的確さに頼もしさを感じやすいでしょう。白の側も、赤の相手の突破力や熱意に、物事が動き出す心地よさを覚えます。赤が先走ったとき、白が筋道を整えると計画が安定します。ただ、赤は急かしすぎず、白は慎重になりすぎない配慮が大切です。互いの速度の差を話し合い、決める日と準備する日を分けておくと、歩調が揃いやすくなります。週の初めに予定を共有し、週末に振り返る小さな会議のような時間を持つと、赤の行動と白の整理がかみ合います。互いの得意を名前で呼んで感謝するだけでも、関係が温まります。どちらも相手の長所を先に口にする習慣が、すれ違いを防ぎます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "red|blue",
            "赤の紋章から見た青の紋章",
            "赤の側から見て相手が青の場合は、補色の関係にあたる、対照的な組み合わせです。外へ向かって動く赤と、内へ深く潜る青は、持ち味が正反対だからこそ、互いに足りない部分を補い合えます。赤の側は、青の相手の静かな洞察や癒しの力に救われる場面があるでしょう。青の側は、赤の相手の背中を押す力に、勇気をもらえます。違いに戸惑うときは、どちらが正しいかを競わず、自分にない視点として受け取ってください。動く時間と休む時間の配分を話し合うと、バランスが整います。補色どうしは、疲れの出方も反対になりやすいものです。赤の側は静かな時間の価値を、青の側は体を動かす爽快さを、相手の流儀で体験してみると、理解が深まります。補い合う関係は、感謝を言葉にするほど長続きします。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "red|yellow",
            "赤の紋章から見た黄の紋章",
            "赤の側から見て相手が黄の場合は、行動の赤と熟成の黄が重なる組み合わせです。赤の側は、黄の相手の経験に裏打ちされた落ち着きや知恵に、安心を覚えやすいでしょう。黄の側は、赤の相手の若々しい行動力に、自分の知恵を活かす場面を見つけます。赤が種をまき、黄が育てて実らせるという役割分担が自然に生まれます。赤が結果を急ぎすぎる、黄が慎重になりすぎるといった温度差は、見通しを共有することで和らぎます。互いのペースを尊重し、長い目で成果を見守る姿勢が実を結びます。二人で長期の計画を立て、その一部を赤が先行して試し、黄が結果を見て整える流れを作ると、無理のない前進になります。経験談を聞く時間と、新しい試みを共有する時間の両方を大切にしてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "white|red",
            "白の紋章から見た赤の紋章",
            "白の側から見て相手が赤の場合は、整えの白が行動の赤の勢いに出会う組み合わせです。白の側は、赤の相手の迷いのない動きや生命力に、刺激と憧れを感じやすいでしょう。言葉や段取りを整えて支える役割を担うと、赤の相手の勢いが形を持ちます。反面、突然の行動に戸惑ったり、整える前に進められて疲れたりすることもあります。事前に予定や考えを共有する習慣を作ると安心です。白の落ち着きは、赤にとって貴重な拠り所になります。感謝の言葉を、こまめに伝え合いましょう。赤の行動を止めるのではなく、方向だけを一緒に確認する姿勢が、白の側の疲れを減らします。成果が出たときは、整えた準備の働きも含めて、二人で喜び合ってください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "white|white",
            "白と白の紋章の組み合わせ",
            "白と白の組み合わせは、整えることと伝えることを大切にする、誠実な二人です。言葉遣いや約束の守り方、身の回りの清潔さなど、価値観が近いので、安心して過ごせる関係になりやすいでしょう。物事を整理する感覚が似ているため、意思疎通もなめらかです。一方で、互いに厳しい目を持ちやすく、細かな点が気になって指摘が続くと、息苦しさが生まれます。完璧を求めすぎず、ゆるやかな余白を二人の決まりごとに入れてください。笑い合える時間を意識して作ると、清らかな絆が温かみを増します。月に一度は予定を決めない日を作り、思いつくままに過ごしてみてください。整えすぎない時間が、誠実な二人の関係に、自然な笑いと柔らかさをもたらします。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "white|blue",
            "白の紋章から見た青の紋章",
            "白の側から見て相手が青の場合は、整えの白と内面の青が出会う、穏やかな組み合わせです。白の側は、青の相手の深い感受性や、変化を受け止める柔らかさに惹かれやすいでしょう。青の側は、白の相手の誠実な言葉や筋道に、心を預けられる安心感を持ちます。白は整えることを急ぎすぎず、青の気持ちの動きを待つ姿勢が合います。青は内に抱え込まず、少しずつ言葉にして白に伝えると、行き違いが減ります。静かな時間を共有することで、信頼が深まる関係です。二人で静かな場所へ出かけたり、同じ本を読んで感想を語り合ったりすると、心が近づきます。白は言葉の優しさを、青は気持ちの率直さを、少しずつ磨いていくとよいでしょう。共有した静けさを、二人だけの時間として大切にしてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "white|yellow",
            "白の紋章から見た黄の紋章",
            "白の側から見て相手が黄の場合は、補色の関係にあたる、対照的な組み合わせです。整えて伝える白と、熟成して答えを見いだす黄は、役割が異なるぶん、補い合う力が強くなります。白の側は、黄の相手の知恵や経験に基づく視点から、物事を深く見る学びを得られるでしょう。黄の側は、白の相手の言葉の明快さに、自分の考えを整理する助けを感じます。白は結論を急がず、黄は伝える努力を惜しまないことが大切です。互いの時間感覚の違いを面白がる姿勢が、関係を豊かにします。二人の間に、意見を交わす定期的な場を設けると、補色の力が活きます。結論に至る道筋を共有し、互いの得意分野を認めて任せ合うことで、成果が安定します。対照的な二人だからこそ、一緒に過ごす時間が互いの視野を広げます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "blue|red",
            "青の紋章から見た赤の紋章",
            "青の側から見て相手が赤の場合は、補色の関係にあたる、対照的な組み合わせです。内面を深く見つめる青と、外へ向かって行動する赤は、反対の性質ゆえに惹かれ合う面があります。青の側は、赤の相手の勢いに背中を押され、閉じていた気持ちが動き出すでしょう。赤の側は、青の相手の静けさや深い理解に、心を落ち着ける場所を見つけます。ペースの違いで疲れるときは、一人の時間を認め合うと安心です。違いを埋めるより、違いがあるから成り立つ関係と捉えてください。赤の勢いに疲れたときは、無理に合わせず、小さく意思表示することが大切です。青の感じ方を言葉にして伝えると、赤の側も歩調を調整しやすくなり、互いの理解が深まります。違いを理由に距離を置くより、違いを話題にして近づいてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "blue|white",
            "青の紋章から見た白の紋章",
            "青の側から見て相手が白の場合は、内面の青と整えの白が重なる、静かな組み合わせです。青の側は、白の相手の誠実で整った言葉が、自分の曖昧な気持ちを形にしてくれると感じやすいでしょう。白の側は、青の相手の繊細さや想像力に、新しい視点をもらえます。青が気持ちを抱え込んでいるときは、白が急かさずに耳を傾けると、少しずつ心がほどけます。互いに控えめで遠慮が続くと、本音が見えにくくなるため、小さな気持ちを早めに共有する習慣が役立ちます。白の整理の力を借りて、気持ちを書き出してみるのも効果的です。青の側から見た世界を白に説明する時間は、二人にとって新しい発見の場になり、信頼が静かに育ちます。控えめな気持ちほど、言葉にして初めて相手に届きます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "blue|blue",
            "青と青の紋章の組み合わせ",
            "青と青の組み合わせは、変化と内面の深さを共有する二人です。感受性の高さや、想像力の豊かさ、相手の気持ちを察する優しさが重なるため、言葉が少なくても通じ合う場面が多くなります。静かな時間を一緒に過ごして、心地よさを感じられる関係です。一方、二人とも内にこもりやすく、悩みを抱えると一緒に沈んでしまう場合があります。外の風を入れるために、散歩や小旅行など、気分転換の機会を計画的に作ってください。気持ちを言葉にして外へ出す習慣が、関係の安定を支えます。二人で一つの趣味や創作に取り組むと、内面の豊かさが形になって、自信につながります。落ち込んだ日は、無理に励まさず、ただそばにいる優しさが支えになります。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "blue|yellow",
            "青の紋章から見た黄の紋章",
            "青の側から見て相手が黄の場合は、内面の青と熟成の黄が出会う、実りの多い組み合わせです。青の側は、黄の相手の経験や知恵が、自分の漠然とした感覚に言葉を与えてくれると感じやすいでしょう。黄の側は、青の相手の感受性や直感から、新しい気づきを受け取ります。青が深く感じ、黄が整理して形にするという役割が自然に生まれます。青は意見を遠慮せず、黄は答えを急がないことで、対話が実り豊かになります。時間をかけて育つ関係を、焦らず味わってください。二人で学びの場に通ったり、日記を交換したりして、感じたことと考えたことを重ね合わせると、関係が深まります。小さな気づきを共有する時間を、日課のように続けてみてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "yellow|red",
            "黄の紋章から見た赤の紋章",
            "黄の側から見て相手が赤の場合は、熟成の黄が行動の赤と出会う組み合わせです。黄の側は、赤の相手の若々しい行動力や、迷いのない前進に、刺激と元気をもらえるでしょう。赤の側は、黄の相手の経験に支えられた落ち着きに、安心して動ける土台を感じます。黄は先を見通す知恵で赤の背中を押し、赤は動くことで黄の学びを実践へ導きます。黄が慎重になりすぎたり、赤が結果を急ぎすぎたりする温度差は、目的を共有することで和らぎます。互いの役割に敬意を持って関わりましょう。赤の試みを黄が見守り、うまくいった点と改善点を一緒に整理する時間を持つと、成長が加速します。経験の話を押しつけず、問いかけの形で伝えるのが、気持ちよく届くコツです。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "yellow|white",
            "黄の紋章から見た白の紋章",
            "黄の側から見て相手が白の場合は、補色の関係にあたる、対照的な組み合わせです。熟成して答えを育てる黄と、整えて伝える白は、反対の性質ゆえに互いを引き立てます。黄の側は、白の相手の明快な言葉遣いや整理の力に、自分の考えを外へ届ける手がかりを得られるでしょう。白の側は、黄の相手の経験からにじむ知恵に、物事を深く見る視点を学びます。黄は伝える努力を、白は待つ姿勢を意識すると、話が噛み合います。時間感覚の違いを楽しむ余裕が、関係を豊かにします。白の整理を借りて、黄の知恵を人に伝わる形にまとめる共同作業は、とても実りが大きくなります。意見が食い違ったときは、時間を置いて、互いの考えを書き出してみてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "yellow|blue",
            "黄の紋章から見た青の紋章",
            "黄の側から見て相手が青の場合は、熟成の黄と内面の青が重なる、深みのある組み合わせです。黄の側は、青の相手の繊細な感受性と変化への柔軟さから、自分の経験を新しい視点で見直す機会を得られるでしょう。青の側は、黄の相手の積み重ねた知恵に、心を預けられる安心感を持ちます。黄が答えを急がず、青の気持ちの動きを待つと、信頼が深まります。青は感じたことを遠慮せず言葉にして、黄の知恵と重ね合わせてください。ゆっくりと熟す関係を味わえます。季節の移り変わりを一緒に味わう、散歩や食事の時間を大切にすると、二人のリズムが整います。黄の経験談に、青が自分の感覚で応える対話を、折に触れて楽しんでください。穏やかな時間の流れを、二人の財産として大切にしましょう。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "yellow|yellow",
            "黄と黄の紋章の組み合わせ",
            "黄と黄の組み合わせは、熟成と知恵を大切にする、落ち着いた二人です。経験を重ねて答えを見いだす姿勢が似ているため、物事の捉え方や時間の使い方に通じるものがあります。急がず、じっくり育てる関係になりやすいでしょう。一方、二人とも結論に至るまで時間がかかり、決断が先延ばしになることもあります。期限を二人で決めておくと、話が前へ進みます。互いの経験を語り合い、学びを共有する時間を意識して作ると、関係がさらに深く実ります。感謝の言葉も、惜しまず伝えましょう。二人の経験を一冊のノートにまとめたり、お互いの学びを教え合ったりすると、知恵が循環します。新しい分野にも一緒に挑戦し、熟成だけに偏らない刺激を取り入れるのも効果的です。"));
        return list;
    }

    /// <summary>
    /// Static initializers run in textual order, so All must stay above Index, which reads it. If
    /// the two were reversed, ToDictionary would receive null and throw, failing the type's
    /// initialization.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>
    /// A duplicate Key would make ToDictionary throw ArgumentException during type initialization,
    /// so every pair key must be unique.
    /// </summary>
    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
