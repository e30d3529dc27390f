/*
 * Turns dates into kins and builds a person's profile, a pair's compatibility and a month's
 * wavespell runs. All calculators share one master, and lookups use each number minus one, so
 * master lists are ordered by number from 1. BuildCompatibility works on profiles that
 * BuildProfile has already built.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Core.Services;

/// <summary>IMayaEngine の既定実装。PC・iPad・iPhone 共通のコアエンジン。</summary>
public sealed class MayaEngine : IMayaEngine
{
    private readonly IMayaMasterProvider _master;
    private readonly IKinCalculator _kin;
    private readonly IOracleCalculator _oracle;
    private readonly ILifeCycleCalculator _life;
    private readonly IRelationResolver _relation;

    /// <summary>既定の組み込みマスターを用いるエンジン。</summary>
    public MayaEngine() : this(MayaMasterProvider.Default) { }

    /// <summary>任意のマスターを用いるエンジン（決定論テスト・検証ビルド用差し替え可）。</summary>
    public MayaEngine(IMayaMasterProvider master)
    {
        _master = master;
        // Created in dependency order: the oracle and life-cycle calculators take the kin
        // calculator, and the relation resolver takes the oracle calculator.
        _kin = new KinCalculator(master);
        _oracle = new OracleCalculator(_kin);
        _life = new LifeCycleCalculator(_kin);
        _relation = new RelationResolver(_oracle);
    }

    public MayaProfile BuildProfile(MayaProfileRequest request)
    {
        var s = request.Settings;
        var birth = _kin.Resolve(request.Subject.BirthDate, s.LeapMode);
        var k = birth.Primary;
        return new MayaProfile(
            request.Subject,
            birth,
            _oracle.For(k),
            _life.YearKins(birth, request.Subject.BirthDate, s.Feb29Policy),
            _master.Seals[k.SealNo - 1],
            _master.Tones[k.ToneNo - 1],
            _master.Wavespells[k.WavespellNo - 1],
            _master.Castles[k.CastleNo - 1],
            s.RulesetId,
            s.Version);
    }

    public MayaCompatibility BuildCompatibility(MayaProfile a, MayaProfile b)
    {
        var ka = a.Birth.Primary;
        var kb = b.Birth.Primary;
        var relAB = _relation.Relation(ka, kb);
        var relBA = _relation.Relation(kb, ka);
        // 関係は双方向の表現なので列挙値の小さい方の向きを代表値にする。
        var rel = (KinRelation)Math.Min((int)relAB, (int)relBA);
        // Indices two apart count as complement, which pairs red with blue, or white with any
        // colour outside the first three; any other different pair is adjacent.
        var color = ka.Color == kb.Color ? ColorRelation.Same
            : Math.Abs(ColorIndex(ka.Color) - ColorIndex(kb.Color)) == 2
                ? ColorRelation.Complement : ColorRelation.Adjacent;
        // Tones summing to 14 are complements, e.g. 1 with 13 or 6 with 8, so tone 7 can only ever
        // be Same.
        var tone = ka.ToneNo == kb.ToneNo ? ToneRelation.Same
            : ka.ToneNo + kb.ToneNo == 14 ? ToneRelation.Complement : ToneRelation.Other;
        return new MayaCompatibility(a, b, rel, color, tone, Score(rel, color, tone));
    }

    /// <summary>色の並び（red→white→blue→その他）＝ color index。</summary>
    private static int ColorIndex(Color c) => c switch
    {
        Color.Red => 0, Color.White => 1, Color.Blue => 2, _ => 3,
    };

    /// <summary>
    /// 0..100 の加点式スコア（総合＋テーマ別）。
    /// </summary>
    private static CompatibilityScores Score(KinRelation rel, ColorRelation c, ToneRelation t)
    {
        static int Clamp(int v) => Math.Clamp(v, 0, 100);
        // 基礎点：関係の点に色・音の加点を足す。
        int baseScore = rel switch
        {
            KinRelation.SameKin => 85,
            KinRelation.Occult => 82,
            KinRelation.Antipode => 80,
            KinRelation.Guide => 78,
            KinRelation.Analog => 72,
            KinRelation.SameSeal => 70,
            KinRelation.SameTone => 66,
            KinRelation.ComplementTone => 64,
            KinRelation.SameColor => 60,
            KinRelation.SameWavespell => 58,
            _ => 50,
        };
        // Worked case: Occult 82 plus complementary colour 6 and complementary tone 4 gives 92;
        // the love score adds 6 for 98, and the clamp keeps each score within 0 to 100.
        baseScore += c switch { ColorRelation.Same => 4, ColorRelation.Complement => 6, _ => 0 };
        baseScore += t switch { ToneRelation.Same => 3, ToneRelation.Complement => 4, _ => 0 };

        // テーマ別：関係に応じた加点。
        static int Bonus(KinRelation rel, params (KinRelation, int)[] table)
            => table.Where(x => x.Item1 == rel).Select(x => x.Item2).FirstOrDefault();

        // Bonus returns the first table value listed for the relation, or 0 when it is not listed,
        // so such a theme equals the base score.
        int love = baseScore + Bonus(rel,
            (KinRelation.Occult, 6), (KinRelation.Antipode, 5), (KinRelation.Guide, 2));
        int work = baseScore + Bonus(rel,
            (KinRelation.Guide, 6), (KinRelation.Analog, 4), (KinRelation.SameWavespell, 4));
        int friendship = baseScore + Bonus(rel,
            (KinRelation.Analog, 6), (KinRelation.SameSeal, 4), (KinRelation.SameTone, 4));
        int family = baseScore + Bonus(rel,
            (KinRelation.SameColor, 4), (KinRelation.SameSeal, 3), (KinRelation.Guide, 3));

        return new CompatibilityScores(Clamp(baseScore), Clamp(love), Clamp(work), Clamp(friendship), Clamp(family));
    }

    public KinResolution DailyKin(DateOnly date, LeapMode mode = LeapMode.JpStandard)
        => _kin.Resolve(date, mode);

    public IReadOnlyList<MonthWave> MonthlyWaves(int year, int month, LeapMode mode = LeapMode.JpStandard)
    {
        var result = new List<MonthWave>();
        int days = DateTime.DaysInMonth(year, month);
        // curWave starts at 0, which no wavespell number can be since numbers index the master
        // from 1, so day 1 always opens a run and Flush skips the empty one.
        int curWave = 0; int curSeal = 0; DateOnly from = default; DateOnly last = default;
        int count = 0; int gaps = 0;
        void Flush() { if (count > 0) result.Add(new MonthWave(curWave, curSeal, from, last, count, gaps)); }
        for (int d = 1; d <= days; d++)
        {
            var date = new DateOnly(year, month, d);
            var k = _kin.Resolve(date, mode).Primary;
            if (k.WavespellNo != curWave)
            {
                Flush();
                curWave = k.WavespellNo;
                // The run's seal comes from the wavespell master entry, not from the seal of its
                // first day this month.
                curSeal = _master.Wavespells[curWave - 1].SealNo;
                from = date; count = 0; gaps = 0;
            }
            count++;
            if (k.IsGap) gaps++;
            last = date;
        }
        // The final run is only added here, and a run cut by the month end counts just this
        // month's days.
        Flush();
        return result;
    }
}
