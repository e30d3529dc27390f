/*
 * Holds five fixed reading entries keyed "1" to "5" and finds them by a string key or by a number.
 * BuildEntries fills a list once, when the class is first used. All keeps that list, and Index
 * maps each entry's Key to it with ordinal comparison. Both Find overloads end in one lookup in
 * Index and return null when nothing matches.
 */
namespace MayaPro.Text.Library;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 城の基本情報（五城）。
/// </summary>
public static class CastleLibrary
{
    /// <summary>辞書の分類名。</summary>
    public const string CategoryName = "城";

    /// <summary>項目の一覧。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>城のキー（"1" ～ "5"）から項目を引く。</summary>
    public static PremiumReadingEntry? Find(string key)
    {
        // Comparison is ordinal, so the key must match exactly: " 3" or "03" returns null. A null
        // key makes Dictionary.TryGetValue throw ArgumentNullException.
        return Index.TryGetValue(key, out var entry) ? entry : null;
    }

    /// <summary>城の番号から項目を引く。</summary>
    public static PremiumReadingEntry? Find(int castleNo)
    {
        // Turns the number into its digits and reuses the string lookup. For example, 3 becomes
        // "3" and finds slot 2, the 青の城 entry, while 0 or 6 finds nothing and returns null.
        return Find(castleNo.ToString());
    }

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>(5);
        // Slots hold keys in number order, so the slot of castle n is n − 1.
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "1",
            "赤の城",
            "赤の城は、東の方角と「はじまり」を担う城で、260日の暦のうち最初の52日にあたります。物事に火が灯り、芽が動き始める勢いが、この城の基調です。この城に生まれた方は、まだ形のないものへ最初の一歩を踏み出す勇気と、周囲を巻き込んで動かす熱を、人生の底流に持ちやすいでしょう。新しい環境へ飛び込むときや、何かの立ち上げを任されたとき、持ち味が自然と表れます。反面、始めることに力を使い切って、続ける段階で息切れしやすい面もあります。仲間や仕組みに引き継ぐ段取りを早めに考えておくと、はじまりの熱が長く実を結びます。年回りのキンがこの城に入る年も、新しい挑戦に向く節目として読めます。手元の小さな種に火を灯す気持ちで、今日できる一歩を選んでください。その積み重ねが、赤の城らしい力強い流れを育てていきます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "2",
            "白の城",
            "白の城は、北の方角と「初心にかえる」を担う城で、暦の2番目の52日にあたります。熱く広がった物事を静かに見つめ直し、余計なものを手放して、本質を磨き直す段階がこの城の基調です。この城に生まれた方は、物事の筋道を整える力と、精神的な深まりを求める姿勢を、人生の底流に持ちやすいでしょう。忙しさの中でも、ふと立ち止まって自分の原点を確かめる感覚が働きます。反面、整えることを重視するあまり、動き出しが慎重になりすぎる面もあります。八割の準備で踏み出す決まりを持つと、澄んだ集中力が実を結びます。年回りのキンがこの城に入る年も、暮らしと心の整頓に向く節目として読めます。一日の終わりに、今日手放せたものと残したいものを分けて眺める習慣が、白の城の澄んだ力を支えます。静けさを味方にする姿勢が、道を照らします。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "3",
            "青の城",
            "青の城は、西の方角と「変化と展開」を担う城で、暦の3番目の52日にあたります。それまでの形が変わり、新しい姿へと広がっていく動きが、この城の基調です。この城に生まれた方は、変化を受け入れる柔軟さと、状況を動かす推進力を、人生の底流に持ちやすいでしょう。環境の移り変わりを恐れず、むしろ流れに乗って視野を広げていく場面で、持ち味が輝きます。反面、変化が続くと拠り所を見失いやすい面もあります。日課や大切な人との時間など、変わらない支えを一つ決めておくと、展開の波を軽やかに渡れます。年回りのキンがこの城に入る年も、転機や環境の変化に向き合う節目として読めます。変化の最中にいるときは、昨日の自分と今日の自分の違いを書き留めてみてください。成長の足跡が見えると、展開への不安が期待に変わっていきます。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "4",
            "黄の城",
            "黄の城は、南の方角と「答えが見える」を担う城で、暦の4番目の52日にあたります。経験が実り、自分なりの答えや成果がはっきりしてくる段階が、この城の基調です。この城に生まれた方は、物事を熟成させて深く理解する力と、学んだことを形にして届ける力を、人生の底流に持ちやすいでしょう。時間をかけて培った知恵が、周囲の道しるべになる場面が訪れます。反面、答えを急いで探し、途中の学びを見落としやすい面もあります。成果と同じくらい、過程で気づいたことを記録しておくと、熟成の味わいが深まります。年回りのキンがこの城に入る年も、成果を確かめて整える節目として読めます。実った成果は、独り占めせず周囲と分け合うと、さらに深い意味を持ちます。南の光に照らされた答えを、誰かの助けにする姿勢が黄の城の魅力です。"));
        list.Add(new PremiumReadingEntry(
            CategoryName,
            "5",
            "緑の城",
            "緑の城は、中央の位置と「まとめ」を担う城で、暦の最後の52日にあたります。それまでの流れを一つに統合し、全体を調和させて完成へ導く段階が、この城の基調です。この城に生まれた方は、人や物事をつなぎ、全体を見渡してまとめる力を、人生の底流に持ちやすいでしょう。異なる立場の意見を橋渡しする、散らばった情報を一つの形に仕上げるといった場面で、持ち味が表れます。反面、全体を気にするあまり、自分の本音を後回しにしやすい面もあります。まとめ役の合間に、自分だけの関心を育てる時間を持つと、中央に立つ力が安定します。年回りのキンがこの城に入る年も、統合と区切りの節目として読めます。まとめ役を担う日は、結論を急がず、全員の声が出そろうまで待つ余裕を持つと安定します。緑の城らしい調和は、聞く姿勢から生まれていきます。"));
        return list;
    }

    /// <summary>
    /// Static initializers run in textual order, so All must stay above Index, which reads it.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>
    /// ToDictionary throws ArgumentException on a duplicate Key, so two entries with the same key
    /// would make the class fail to initialize.
    /// </summary>
    private static readonly Dictionary<string, PremiumReadingEntry> Index =
        All.ToDictionary(e => e.Key, StringComparer.Ordinal);
}
