/*
 * Holds the thirteen tone-of-the-year readings as a fixed in-memory table and answers lookups by
 * tone number. When the type initializes, BuildEntries builds the list once and a dictionary is
 * then keyed from it, so both are ready before any member runs and every caller shares them.
 * Entries returns the list in tone order 1 to 13. The two Find overloads go through the dictionary
 * and return null instead of throwing when a tone has no entry.
 */
namespace MayaPro.Text.Library;

public static class ToneYearLibrary
{
    /// <summary>
    /// Category label put into every entry built below. The wave-position table uses a different
    /// label, so each entry records which table produced it.
    /// </summary>
    public const string CategoryName = "音×年回り";

    /// <summary>
    /// Static fields initialize in textual order, so this field must stay above Index. If it moved
    /// below, Index would call ToDictionary on a null list and the type initializer would fail.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>
    /// Ordinal comparison matches keys character by character, so "13" finds tone 13 but " 13" or
    /// full-width digits do not. ToDictionary throws on a repeated key, so two entries with the
    /// same number would break the class on first access.
    /// </summary>
    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);

    /// <summary>
    /// Returns the same list built at startup, so Entries[n - 1] is tone n for as long as
    /// BuildEntries adds entries in ascending order.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Returns null for any key not in the table, for example "0", "14" or "05". A null key makes
    /// TryGetValue throw ArgumentNullException.
    /// </summary>
    public static PremiumReadingEntry? Find(string key)
        => Index.TryGetValue(key, out var e) ? e : null;

    /// <summary>
    /// Turns the number into its decimal string and reuses the string lookup. 5 becomes "5" and
    /// finds tone 5, while 0, 14 or any negative number matches no key and yields null.
    /// </summary>
    public static PremiumReadingEntry? Find(int toneNo)
        => Find(toneNo.ToString());

    /// <summary>
    /// Called only from All's initializer, so it runs once, and the order it adds entries in is the
    /// order Entries reports.
    /// </summary>
    private static List<PremiumReadingEntry> BuildEntries()
    {
        // The capacity matches the thirteen entries added below, so the list never grows while it
        // is filled.
        var list = new List<PremiumReadingEntry>(13);
        // The second argument is the tone number as a plain decimal string. It becomes the key
        // that Find matches, so it has to stay in that form.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "1",
            "音1・磁気の年",
            "音1の磁気の年は、十三年のリズムの扉が開く一年です。キーワードは「目的」で、何のために動くのかを自分の言葉で定め直すと、人やチャンスが自然と引き寄せられる流れになります。誕生日の頃に、これから一年で大切にしたいことを三つ書き出してみてください。数を絞るほど、磁石の向きがそろいます。まだ形のない思いつきでも構いません。周囲への宣言は、気持ちが固まってからで十分です。準備を急ぎすぎず、方向を見定める期間と割り切ると、二年目以降の歩みが軽くなります。迷ったときは、一年後にどんな景色の中にいたいかを思い浮かべてください。年の初めに、手帳の最初のページへ今年の合言葉を一行書いておくと、迷ったときの目印になります。決めた目的を月ごとの小さな行動に分けると、最初の一歩も踏み出しやすくなります。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "2",
            "音2・月の年",
            "音2の月の年は、二つの極の間で課題を見つめる一年です。「挑戦」という言葉が示すとおり、前の年に定めた目的に対して、壁や迷いが姿を現しやすくなります。それは進路が間違っているという意味ではなく、道の確かさを試される時間と読めます。選択肢を紙に並べて比べ、どちらにも利点があると認めたうえで選ぶと、後悔が少なくなります。意見の食い違う相手とは、勝ち負けではなく折り合う点を探してください。揺れる気持ちは自然なものです。三か月に一度、進み具合を見直す日を決めておくと、迷いの中でも足元が確かになります。迷いが強い日は、結論を出す日と、ただ考える日を分けると心が休まります。信頼できる人に状況を話し、意見をもらうだけでも、壁の大きさが違って見えてきます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "3",
            "音3・電気の年",
            "音3の電気の年は、止まっていたものに電流が通るように、動きが活発になる一年です。「奉仕」の音らしく、誰かの役に立つ場面で気持ちが入り、人間関係や活動の輪が広がります。頼まれごとが増えますが、すべてを引き受けると消耗するため、自分の力が活きる依頼を選んでください。動いた先で得た縁は、手帳に名前と一言で残しておくと後で役立ちます。忙しい時期ほど、休む日を先に予定へ入れておく工夫が効きます。広げた輪を丁寧に結び直す気持ちで過ごすと、勢いが空回りせず、実りへつながっていきます。新しく始めた活動は、続ける仕組みを作ってから広げると、疲れが残りません。人の役に立った実感を日記に一行残すと、勢いを保つ燃料になります。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "4",
            "音4・自己存在の年",
            "音4の自己存在の年は、ここまでの思いに輪郭を与える一年です。「形」の音は、アイデアを仕組みや習慣へ落とし込む作業と相性がよく、計画表、家計の見直し、住まいの整理、学びの手順づくりなどに向いています。自分は何を大切にして何を手放すのかを定義し直すことで、気持ちの軸も整います。完璧な設計図を待つより、小さな型を作って試し、直しながら固めるのが近道です。地味な作業が続いても、この年に築いた土台は、後に続く年々の支えとなります。一年の終わりに、できあがった形を眺めて自分をねぎらってください。整えた型は、半年後に一度見直して手直しすると、自分に合った形へ近づいていきます。道具や環境を整えることも、形づくりの大切な一部と考えてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "5",
            "音5・倍音の年",
            "音5の倍音の年は、これまでの蓄積が中心の力となり、周囲を照らしやすい一年です。「輝き」の音は、役割や責任を任されることを通じて存在感が増していく流れを示します。頼られる場面が増えますが、すべてを自分が背負う必要はありません。得意な部分を前に出し、苦手な部分は仲間に託す配分を意識すると、輝きが長持ちします。人前で話す、教える、まとめ役を担うなど、普段なら遠慮することにも手を挙げてみる価値があります。静かな時間に自分を満たす習慣を持つと、光は尽きません。称賛は素直に受け取る練習もしておきましょう。輝く時期ほど、周囲の反応に一喜一憂しやすくなります。評価の言葉は温かく受け取りつつ、基準は自分の納得に置くと、心が安定します。後進を育てる関わりも、光を長持ちさせる方法です。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "6",
            "音6・律動の年",
            "音6の律動の年は、暮らしや仕事のリズムを整えることで力が出る一年です。「平等」の音は、偏りを見つけて均していく働きを持ち、時間の配分、人間関係の貸し借り、役割分担などの釣り合いが気になりやすくなります。無理のない周期を作るため、睡眠、食事、運動、休日の過ごし方を、週単位の型にしてみてください。誰かに偏った負担を見つけたら、責めるより仕組みで解く発想が向いています。急に変えるより、一つずつ整えるほうが長続きします。リズムが安定すると、後半に訪れる変化の年も受け止めやすくなります。週に一度、頑張った自分に報いる小さな時間を決めておくと、リズムが崩れにくくなります。整えた周期が日々の安心になることを、実感できる一年です。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "7",
            "音7・共振の年",
            "音7の共振の年は、内側と外側の響きを合わせる、静かで深い一年です。「調律」の音は、楽器の音を整えるように、自分の本心と日々の行動の間にある小さなズレへ気づかせてくれます。にぎやかな予定を増やすより、ひとりで考える時間、散歩、日記、祈りに近い沈黙の時間が力になります。ふとした直感や偶然の一致が増えるかもしれませんが、意味づけを急がず、メモにとどめておきましょう。人との関係でも、言葉の裏にある響きに耳を澄ませると、深い共感が生まれます。整った音は、自然と周囲へ広がっていきます。寝る前の数分、その日の出来事を静かに振り返る習慣は、調律の助けになります。誰かの言葉に違和感を覚えたら、自分の中のどの部分が反応したのかを見つめてみてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "8",
            "音8・銀河の年",
            "音8の銀河の年は、言うことと行うことを一致させ、信頼を育てる一年です。「調和」の音は、約束を守る、小さな言い逃れを減らす、感謝を言葉にするなど、誠実な積み重ねを大きな力に変えます。目立つ成果より、周囲からの信頼が静かに増していく実感が得られやすいでしょう。自分の価値観を点検し、それに沿わない付き合いや習慣を見直す好機でもあります。暮らしの中の選択に、これでいいのかではなく、これが自分らしいかという物差しを当ててみてください。お手本にしたい人を一人思い浮かべ、真似できる点を探すのも助けになります。誠実さは、大きな約束よりも、小さな連絡や時間の守り方に表れます。今日できる一つの約束を丁寧に果たす日を積み重ねると、周囲からの信頼が自然と根を張っていきます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "9",
            "音9・太陽の年",
            "音9の太陽の年は、意図を一点に絞り、力を集めて前へ進める一年です。「意図」の音は、散らばっていた関心を束ね、いま本当に叶えたいことへ脈を通わせます。あれもこれもと手を広げず、一つの目標に時間と気持ちを注ぐほど、手応えが得られやすいでしょう。言葉にした意図は、毎朝短く読み返すと、日々の選択の羅針盤になります。熱意が空回りしないよう、体力づくりと睡眠の確保も意図の一部と考えてください。周囲に協力を求めることも、目標へ向かう大切な動きです。力の使いどころを見極める一年にしましょう。意図を決めたら、達成までの道を三つの段階に区切ると、進み具合が見えて励みになります。進まない日があっても、意図を手放さずに、翌日の最初の一歩を小さく決め直してください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "10",
            "音10・惑星の年",
            "音10の惑星の年は、育ててきたものが目に見える形になって現れる一年です。「顕現」の音は、頭の中の計画が成果物、作品、実績、肩書きとして具体化する流れを示します。形になったものを客観的に眺め、改善点を見つけて磨く作業にも向いています。完成を急ぐより、現れたものを丁寧に整える気持ちが大切です。周囲の評価が気になる時期ですが、基準は自分の納得に置いてください。成果を共有する場を作ると、思わぬ縁が結ばれます。これまでの歩みを振り返り、積み重ねを記録に残しておくと、次の周期の財産になります。形になったものを人に見せるのは勇気が要りますが、感想を聞くことで次の改善点が見つかります。完成度より、世に出して循環させる姿勢が、この年の実りを大きくします。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "11",
            "音11・スペクトルの年",
            "音11のスペクトルの年は、不要になったものを手放して、軽くなる一年です。「解放」の音は、光が分かれて広がるように、固まった習慣、役割、人間関係の形をほどいていく働きがあります。持ち物の整理、過去の思い込みの見直し、続けてきた義務の棚卸しなどが、気持ちを自由にします。手放すことは否定ではなく、役目を終えたものへの感謝と捉えてください。空いた場所には、新しい風が入りやすくなります。急に何かを断ち切るより、少しずつ減らす進め方のほうが穏やかです。身軽になった自分で、周期の最後の二年に備えましょう。手放す作業は、一度に全部を片づけるより、一日一か所と決めたほうが続きます。軽くなった実感を日々味わうと、新しい物事を迎える余裕が自然と生まれてきます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "12",
            "音12・水晶の年",
            "音12の水晶の年は、人とのつながりが実りを運んでくる一年です。「協力」の音は、水晶が光を通して周囲へ届けるように、一人の力を仲間の力へ変える働きを示します。共同作業、チームでの活動、家族や地域との取り組みで、思いがけない前進が見込めます。自分の手柄にこだわらず、貢献を分かち合う姿勢が信頼を深めます。協力を頼むときは、目的、期待する範囲、お礼の形を最初に伝えると、気持ちのよい関係が続きます。周期の終わりが近づく時期でもあるため、お世話になった人へ感謝を伝える機会を作ってください。協力の輪は、感謝を具体的に伝えるほど温かく広がります。誰かの助けを借りることを弱さと捉えず、お互いの強みを持ち寄る機会として楽しんでください。"));
        // The last tone. Its reading points ahead to the magnetic year of tone 1, closing the
        // thirteen-year cycle.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "13",
            "音13・宇宙の年",
            "音13の宇宙の年は、十三年の周期を締めくくり、次の周期へ橋をかける一年です。「超越」の音は、ここまでの経験を一段高い視点から眺め、意味を見いだす働きを持ちます。達成したことも、うまくいかなかったことも、等しく学びとして受け取れる時期です。区切りを意識して、振り返りのノートを書いたり、節目の儀式のように身の回りを整えたりしてみてください。次の磁気の年に向けた新しい目的の種は、この年の終わりごろに自然と芽生えます。急いで答えを出さず、余韻を味わう余白を残しておくと、次の周期の入口が静かに開きます。周期の終わりには、うまくいった理由と、改善したい点を一つずつ書き出しておくと、次の周期の羅針盤になります。終わりを丁寧に迎えるほど、始まりも清らかに訪れます。"));
        return list;
    }
}
