/*
 * Serves the readings for each of the thirteen days inside a thirteen-day wave, keyed by the day's
 * position. BuildEntries fills the list once when the type initializes, and Index is derived from
 * that list right afterward, so the two always hold the same entries. Entries returns them from
 * day 1 to day 13. Find resolves a position from either its string key or an integer and returns
 * null when no day matches.
 */
namespace MayaPro.Text.Library;

public static class WavePositionLibrary
{
    /// <summary>
    /// Label written into every day entry. It differs from the tone-year label, so each entry
    /// records which table produced it.
    /// </summary>
    public const string CategoryName = "波内位置";

    /// <summary>
    /// Must be declared before Index, because static initializers run from top to bottom and Index
    /// reads All while it is being built.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>
    /// Keys compare ordinally, so "7" matches the seventh day but "07" or "7 " do not. A repeated
    /// position string would make ToDictionary throw and leave the whole type unusable.
    /// </summary>
    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);

    /// <summary>
    /// Same list instance as All, ordered so that Entries[p - 1] is day p for as long as
    /// BuildEntries keeps ascending order.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Unknown keys give null, not an exception. A null key reaches TryGetValue, which throws
    /// ArgumentNullException.
    /// </summary>
    public static PremiumReadingEntry? Find(string key)
        => Index.TryGetValue(key, out var e) ? e : null;

    /// <summary>
    /// Position 13 becomes "13" and returns the final-day entry. Position 0, 14 or any negative
    /// value has no key, so the result is null and callers must check for it.
    /// </summary>
    public static PremiumReadingEntry? Find(int position)
        => Find(position.ToString());

    /// <summary>
    /// Called only from All's initializer, so the entry objects are created exactly once and then
    /// shared.
    /// </summary>
    private static List<PremiumReadingEntry> BuildEntries()
    {
        // Sized for the thirteen days, so adding them needs no reallocation.
        var list = new List<PremiumReadingEntry>(13);
        // Arguments are the category label, the day position as the lookup string, a heading that
        // names the day and its tone, and the reading body.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "1",
            "波の1日目・磁気の音",
            "波の1日目は、13日間の旅の出発点で、磁気の音が「目的」を引き寄せる日です。この日のキンは、新しい波の主題をはっきり掲げる役割を持ちます。朝のうちに、今日から13日間で何を育てたいかを一行で決めておくと、日々の行動が一本の線でつながります。手帳の13日分の欄に、小さな予定を書き込むのも効果的です。すぐに結果を求めず、まず方向を整えることに価値がある日です。準備が整わなくても、気持ちが向いたことを一つだけ始めてみてください。始めた事実が、この波の最初の灯りになります。人との約束や連絡も、目的に沿うものから優先しましょう。初日の過ごし方が波全体の空気を決めるため、朝の最初の行動だけは、意識して丁寧に選んでください。一杯の飲み物を味わう所作でも、十分な始まりの儀式になります。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "2",
            "波の2日目・月の音",
            "波の2日目は、月の音が「挑戦」を映す日です。1日目に掲げた目的に対して、迷いや壁、相反する気持ちがはっきりしてくる時間といえます。うまく進まないと感じても、それは確かめる作業が始まった合図です。選択肢を紙に書き出し、利点と気がかりを並べると、気持ちが整理されます。意見の違う人とも、争わずに折り合う道を探るのに向いています。小さな不安は、解決すべき課題として名前を付けると扱いやすくなります。今日の迷いを明日へ持ち越しすぎないよう、夜に一行だけ今日の気づきを書き留めてください。ゆっくり確かめた分だけ、波の土台は強くなります。迷いの中でも、昨日掲げた目的を一度声に出して読み返すと、軸が戻ってきます。不安を話せる相手に、短く近況を伝えておくのも支えになります。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "3",
            "波の3日目・電気の音",
            "波の3日目は、電気の音が「奉仕」を灯す日です。目的と課題が見えたところに、実際の行動というスイッチが入ります。人の役に立つ形で動くと気持ちが乗り、関わる人や用事が自然に増えていく日です。頼まれごとへ応じる余力があれば、快く引き受けてみてください。ただし、勢いのまま予定を詰めすぎると夕方に疲れが出ます。優先順位を三つに絞り、残りは翌日に回す判断が助けになります。動きながら出会った人の名前や一言は、メモに残しておくと後日の財産です。奉仕の気持ちが空回りしないよう、休憩時間もきちんと確保しましょう。新しい活動や連絡は、午前中の早い時間に動かすと勢いが乗りやすくなります。動いた分だけ、水分と休憩で電池を補うことを忘れないでください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "4",
            "波の4日目・自己存在の音",
            "波の4日目は、自己存在の音が「形」を与える日です。広がった動きを整理し、続けられる型に落とし込むのに向いています。散らかった作業を一覧にする、手順書や家計簿を整える、環境を片づけるなど、仕組みづくりが成果につながります。自分は何を大切にして動いているのかを、もう一度言葉にして確かめるのもよい日です。慎重になりすぎて動かなくなる場合は、小さな試作から始めてください。ここで作った形が、波の中盤を支える骨組みになります。地味な作業でも、今日整えたものは数日後に力を発揮します。夜は整えた成果を眺め、無理のない範囲で明日の準備を軽く済ませましょう。机の上や鞄の中など、身近な場所を整えるだけでも、形を与える日の力が活きます。一つ片づくたびに、気持ちの輪郭もすっきりしていきます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "5",
            "波の5日目・倍音の音",
            "波の5日目は、倍音の音が「輝き」を放つ日です。波の前半で整えた土台の上に、中心となる力が宿り、存在感が増していきます。任された役割に誠実に取り組むと、周囲から信頼や期待が寄せられる場面があるでしょう。得意なことを前に出して、人を励ます言葉をかけるのにも向いています。ただし、責任を一人で抱え込むと疲れが溜まるため、頼れる部分は仲間に託してください。静かに自分を満たす時間を持つと、輝きが穏やかに続きます。称賛を受けたときは、素直に感謝を返しましょう。今日の働きが、波の後半を押し上げる推進力になります。人を励ます一言や、感謝の言葉を意識して口にすると、輝きが周囲へ広がります。謙遜しすぎず、できたことを自分でも認めてあげてください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "6",
            "波の6日目・律動の音",
            "波の6日目は、律動の音が「平等」を整える日です。ここから波の流れが安定して回り出し、バランスをとって進める時間に入ります。仕事と休息、与えることと受け取ることなど、偏りに気づいたら少し調整してください。公平な目で全体を眺めると、無理のある配分が見つかります。生活のリズムを整える、約束の時間を守る、役割を分担し直すなど、地道な運営が実を結びます。急いで変えるより、小さな修正を重ねるほうが長続きします。今日の整った流れが、これから迎える転換の時間を受け止める余裕になります。一日の終わりに、今日の釣り合いはどうだったかを軽く振り返りましょう。食事や睡眠の時間を昨日と揃えるだけで、律動の力が日々の安心感として根づきます。整った感覚を、手帳に一言残しておくのもおすすめです。"));
        // Day 7 sits at the exact middle of the wave, with six days on either side, and its
        // reading names it as the turning point.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "7",
            "波の7日目・共振の音",
            "波の7日目は、共振の音が「調律」を促す、波の折り返しの日です。ちょうど中央にあたり、内と外の響きを確かめるのに向いた静かな時間となります。にぎやかな予定を詰めず、ひとりで考える時間や散歩、日記などを取り入れると、本心が見えてきます。直感やふとした気づきが訪れやすいので、意味づけを急がずメモしておきましょう。人との会話では、言葉の背景にある気持ちへ耳を傾けると、深い理解が生まれます。ここで整えた響きが、後半の動きを軽やかにします。無理に結論を出さず、波の中心で呼吸を整える感覚で過ごすと安心です。夜は早めに休み、明日からの後半戦に備えてください。窓の外や空を数分眺めるなど、何もしない時間をあえて作ると、折り返しの静けさに馴染みます。深い呼吸をゆっくり三回繰り返すだけでも、気持ちが整います。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "8",
            "波の8日目・銀河の音",
            "波の8日目は、銀河の音が「調和」を示す日です。言動を一致させ、これまで積み重ねたことが信頼として実感できる時間になります。約束を守る、感謝を言葉にする、小さな言い逃れをしないなど、誠実な行いが一日の質を決めます。自分の価値観に合わない予定や習慣に気づいたら、今日のうちに見直しの入口を作るとよいでしょう。周囲との関係も、誠実に接するほど穏やかに整います。ここまでの進み具合を点検し、波の主題に沿っているかを確認するのにも向いた日です。整った確信を持って、これから迎える変化の時間へ進みましょう。夜は、今日守れた約束を一つ数えて、静かに一日を締めくくってください。今日の終わりに、約束を守れた場面と、守れなかった場面をそれぞれ一つ思い出してみてください。責めずに眺めると、明日の誠実さが自然と深まります。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "9",
            "波の9日目・太陽の音",
            "波の9日目は、太陽の音が「意図」を一点に集める日です。波の後半の入口で、散らばった関心をまとめ、本当に叶えたいことへ力を注ぐ時間になります。あれもこれもと広げず、今日はこれだけと決めて取り組むと、手応えが得られやすいでしょう。言葉にした意図を朝に読み返すと、行動が迷いにくくなります。熱意が先走りやすい日でもあるため、水分補給と休息を意識的にとってください。周囲に協力を求めるのも、意図を叶える大切な動きです。夜には、今日の集中で何が進んだのかを確かめ、明日へつなぐ一歩を決めておきましょう。小さな前進でも、積み重ねが波の終盤を支えます。今日の意図を紙に書いて、見える場所に置くと、集中が途切れにくくなります。叶えたい姿を具体的に思い描くほど、行動が定まります。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "10",
            "波の10日目・惑星の音",
            "波の10日目は、惑星の音が「顕現」を示す日です。育ててきたものが、目に見える形や成果として現れてくる時間になります。作品や資料、結果の報告など、形にしたものを整えて世に出すのに向いています。出来映えを客観的に眺め、改善点を見つけて磨く作業にも適しています。完成を急ぐより、現れたものを丁寧に確かめる気持ちが大切です。周囲の評価は気になりますが、基準は自分の納得に置いてください。成果を共有すると、思わぬ縁や助言が訪れます。今日の形が、波の締めくくりに向けた確かな足場となります。夜は、ここまでの歩みを短く書き出し、自分の働きをねぎらいましょう。出来上がったものは、信頼できる人に一度見てもらうと、客観的な気づきが得られます。褒め言葉も改善の提案も、成果を磨く大切な材料です。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "11",
            "波の11日目・スペクトルの音",
            "波の11日目は、スペクトルの音が「解放」を促す日です。固まった考えや、役目を終えた習慣をほどいて、軽くなるのに向いています。持ち物の整理、先送りしていた連絡、抱えていた気持ちの吐き出しなどが、心の風通しを良くします。手放すことは否定ではなく、感謝とともに送り出す行いです。急に何かを断ち切らず、小さなものから一つずつ解いていくと穏やかです。身軽になった分だけ、波の終盤に必要な余白が生まれます。夜は温かい飲み物でゆっくり過ごし、今日手放せたものを静かに数えてみましょう。解放感を味わうことも、この日の大切な過ごし方です。小さな引き出し一つでも、不要な物を手放すと、心の風通しが驚くほど変わります。手放した後の空いた空間を、ゆっくり味わってください。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "12",
            "波の12日目・水晶の音",
            "波の12日目は、水晶の音が「協力」を結ぶ日です。ここまでの積み重ねが、人とのつながりを通して実りやすい時間になります。共同作業や、チームでの確認、感謝の伝え合いなど、誰かと力を合わせる行動が向いています。自分の手柄にこだわらず、貢献を分かち合うと、信頼がいっそう深まります。協力を頼むときは、目的と範囲、お礼の形をはっきり伝えると気持ちよく進みます。波の終わりが近づくため、お世話になった人へ一言添えておくのもよいでしょう。つながりの光を受け取り、最終日へ静かに向かう準備が整います。夜は、今日の協力に感謝を込めて、早めに休みましょう。協力してくれた人には、具体的にどの点が助かったかを添えて感謝を伝えると、温かく届きます。言葉が難しければ、短いメッセージでも十分です。"));
        // The final day's text hands over to day 1 of the next wave, matching how position 13
        // wraps back to 1.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "13",
            "波の13日目・宇宙の音",
            "波の13日目は、宇宙の音が「超越」を示す、波の最終日です。13日間の経験を一段高い視点から眺め、意味を見いだして締めくくる日になります。うまくいったことも、思うように進まなかったことも、等しく学びとして受け取る気持ちが整います。手帳や日記で振り返りを書き、次の波へ持ち越すことと手放すことを分けておくと、翌日の入口が清らかです。急いで新しい計画を立てるより、余韻を味わう時間を大切にしてください。波の終わりは次の始まりでもあります。今日の静かな整理が、次の磁気の日を軽やかに迎える準備となります。感謝の気持ちで、波の旅を締めくくりましょう。最終日に書いた振り返りは、次の波の初日に読み返すと、自然に新しい目的へつながります。終わりを丁寧に結ぶほど、始まりが軽くなります。"));
        // The order here is the order Entries exposes, with day 1 first.
        return list;
    }
}
