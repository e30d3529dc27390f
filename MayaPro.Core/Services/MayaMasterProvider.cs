/*
 * Loads the five checked reference tables and the per-year lookup table from CSV resources
 * embedded in the assembly. The constructor reads each resource through EmbeddedCsv, maps its rows
 * to domain records and then runs Validate on itself. If any check fails it throws, so a provider
 * that exists has always passed every check. The static Default instance is built once and shared
 * across the process, and KinCalculator uses its GapKins set.
 */
using System.Globalization;
using System.Reflection;
using MayaPro.Core.Domain;

namespace MayaPro.Core.Services;

/// <summary>
/// 「マヤ暦マスタ」5 テーブル（20 印・13 調・5 城・20 ウェイブスペル・52 欠番KIN）と
/// 年ごとに 12 か月分の値を持つイジチュン（起算日移動）テーブル（1910〜2065）の実装。
///
/// 静的データは CSV を埋め込みリソースとして持ち、初回利用時に 1 度だけ読み出して
/// 読み取り専用のコレクションに載せる（ネットワーク不要）。
/// </summary>
public sealed class MayaMasterProvider : IMayaMasterProvider
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds the instance once, even when several threads touch
    /// Default at the same time. A failed build throws to each caller that reads Value.
    /// </summary>
    private static readonly Lazy<MayaMasterProvider> DefaultLazy = new(() => new MayaMasterProvider());

    /// <summary>埋め込み CSV を載せて検証済みのプロセス共有インスタンス（初回参照時に生成）。</summary>
    public static MayaMasterProvider Default => DefaultLazy.Value;

    /// <summary>既定インスタンスを生成し、埋め込み CSV の読み込み・整合検証を行う。</summary>
    public MayaMasterProvider()
    {
        var asm = typeof(MayaMasterProvider).Assembly;

        // Columns are looked up by header name. A missing column throws KeyNotFoundException, and
        // ParseColor throws on any colour outside its four labels.
        Seals = EmbeddedCsv.ReadRows(asm, "seals.csv").Select(r => new Seal(
                ParseInt(r["no"]), r["name"], r["reading"], ParseColor(r["color"]), r["keyword"],
                r["nature"], r["person"], r["strength"], r["caution"]))
            .ToArray();
        Tones = EmbeddedCsv.ReadRows(asm, "tones.csv").Select(r => new Tone(
                ParseInt(r["no"]), r["name"], r["keyword"], r["phase"]))
            .ToArray();
        Castles = EmbeddedCsv.ReadRows(asm, "castles.csv").Select(r => new Castle(
                ParseInt(r["no"]), r["color"], r["direction"], r["theme"]))
            .ToArray();
        Wavespells = EmbeddedCsv.ReadRows(asm, "wavespells.csv").Select(r => new Wavespell(
                ParseInt(r["no"]), ParseInt(r["start_kin"]), ParseInt(r["seal_no"])))
            .ToArray();
        // Sorted here so that GapKins is ascending whatever order the CSV uses.
        GapKins = EmbeddedCsv.ReadRows(asm, "gap_kins.csv")
            .Select(r => ParseInt(r["kin"])).OrderBy(x => x).ToArray();

        // Each key is a year, and its value holds columns m1..m12 in month order. ToDictionary
        // throws if a year appears twice.
        LookupTable = EmbeddedCsv.ReadRows(asm, "lookup_table_1910_2065.csv")
            .ToDictionary(r => ParseInt(r["year"]),
                r => (IReadOnlyList<int>)Enumerable.Range(1, 12).Select(m => ParseInt(r["m" + m])).ToArray());

        // 取り違え混入は取得時に明瞭に失敗させる(画面・集計に不正行を流さない)。
        var check = Validate(this);
        // Runs only after every property has been assigned, because Validate reads them all
        // through the interface.
        if (check.Count > 0)
            throw new InvalidOperationException("マヤ暦マスタの整合検証に失敗: " + string.Join(" / ", check));
    }

    /// <summary>20 個の印。</summary>
    public IReadOnlyList<Seal> Seals { get; }

    /// <summary>13 個の調。</summary>
    public IReadOnlyList<Tone> Tones { get; }

    /// <summary>5 個の城。</summary>
    public IReadOnlyList<Castle> Castles { get; }

    /// <summary>260 日を 20 等分した 20 個のウェイブスペル。</summary>
    public IReadOnlyList<Wavespell> Wavespells { get; }

    /// <summary>52 個の欠番KIN（昇順）。</summary>
    public IReadOnlyList<int> GapKins { get; }

    /// <summary>イジチュン表（年 → 12 か月分の値）。</summary>
    public IReadOnlyDictionary<int, IReadOnlyList<int>> LookupTable { get; }

    /// <summary>
    /// 整合性検証（番号 1..N の連番重複なし・欠番 52 の点対称・件数・範囲）。
    /// 取り違えで数値が静かに壊れないよう、初期化時に使う。
    /// </summary>
    public static IReadOnlyList<string> Validate(IMayaMasterProvider p)
    {
        var err = new List<string>();

        // For example, tone numbers 1,2,2,4,… with 13 entries pass the count check but fail both
        // the duplicate check and the 1..13 sequence check.
        static void Seq(List<string> e, string name, IEnumerable<int> nos, int count)
        {
            var list = nos.ToList();
            if (list.Count != count) e.Add($"{name}: 件数 {list.Count} (期待 {count})");
            if (list.Distinct().Count() != list.Count) e.Add(name + ": 番号が重複");
            // Sorting first means rows may come in any order, as long as together they are exactly
            // 1..count.
            if (!list.OrderBy(x => x).SequenceEqual(Enumerable.Range(1, count)))
                e.Add($"{name}: 番号が1..{count}の連番でない");
        }

        Seq(err, "seals", p.Seals.Select(x => x.No), 20);
        Seq(err, "tones", p.Tones.Select(x => x.No), 13);
        Seq(err, "castles", p.Castles.Select(x => x.No), 5);
        Seq(err, "wavespells", p.Wavespells.Select(x => x.No), 20);

        if (p.GapKins.Count != 52) err.Add($"gap_kins: 件数 {p.GapKins.Count} (期待 52)");
        if (p.GapKins.Distinct().Count() != p.GapKins.Count) err.Add("gap_kins: 重複");
        if (p.GapKins.Any(g => g < 1 || g > 260)) err.Add("gap_kins: 範囲外(1..260)");
        var set = p.GapKins.ToHashSet();
        // Every gap KIN must have its mirror in the set, e.g. 1 with 260 and 130 with 131.
        if (p.GapKins.Any(g => !set.Contains(261 - g)))
            err.Add("gap_kins: 点対称(g <-> 261-g)でない");

        foreach (var w in p.Wavespells)
        {
            // Wavespell 3 must start at KIN 27, and its seal must be (27-1)%20+1 = 7.
            if (w.StartKin != 13 * (w.No - 1) + 1) err.Add($"wavespells: No{w.No} start_kin 不正");
            if (w.SealNo != (w.StartKin - 1) % 20 + 1) err.Add($"wavespells: No{w.No} seal_no 不正");
        }

        // This is the same sealNo % 4 rule that KinCalculator.FromNumber uses, so the table's
        // colours and the computed colours cannot drift apart.
        foreach (var s in p.Seals)
            if ((int)s.Color != s.No % 4) err.Add($"seals: No{s.No} 色が s mod 4 と不一致");

        // 156 is the number of years from 1910 to 2065 inclusive. The loop below then checks that
        // each of those years is present and has 12 values in 0..259.
        if (p.LookupTable.Count != 156) err.Add($"lookup_table: 年数 {p.LookupTable.Count} (期待 156)");
        for (int y = KinCalculator.LookupFirstYear; y <= KinCalculator.LookupLastYear; y++)
        {
            if (!p.LookupTable.TryGetValue(y, out var r) || r.Count != 12 ||
                r.Any(v => v < 0 || v > 259))
                err.Add($"lookup_table: {y} 行が不正");
        }
        return err;
    }

    /// <summary>
    /// Parses with the invariant culture, so the result does not depend on the machine's locale.
    /// Any text that is not an integer throws FormatException.
    /// </summary>
    private static int ParseInt(string s) => int.Parse(s, CultureInfo.InvariantCulture);

    private static Domain.Color ParseColor(string s) => s switch
    {
        "赤" => Domain.Color.Red,
        "白" => Domain.Color.White,
        "青" => Domain.Color.Blue,
        "黄" => Domain.Color.Yellow,
        _ => throw new InvalidOperationException("不明な色: " + s),
    };
}
