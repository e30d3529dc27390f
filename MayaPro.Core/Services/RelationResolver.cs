/*
 * Names the single strongest relation between two KINs. It checks them against a fixed priority
 * list and stops at the first rule that matches.
 */
using MayaPro.Core.Domain;

namespace MayaPro.Core.Services;

/// <summary>
/// 2 つの KIN の関係を、優先順位の高いものから判定して 1 つ返す。
/// </summary>
public sealed class RelationResolver(IOracleCalculator oracle) : IRelationResolver
{
    private readonly IOracleCalculator _oracle = oracle;

    /// <summary>既定コンストラクタ（OracleCalculator）。</summary>
    public RelationResolver() : this(new OracleCalculator()) {}

    /// <summary><paramref name="a"/> から見た <paramref name="b"/> の関係を返す（最初に一致したもの）。</summary>
    public KinRelation Relation(Kin a, Kin b)
    {
        // Equality is checked first, because a KIN could otherwise match one of its own derived
        // KINs.
        if (a.Number == b.Number) return KinRelation.SameKin;
        // Only a's oracle is computed, so the answer is from a's point of view, and swapping the
        // arguments may give a different relation.
        var o = _oracle.For(a);
        if (b.Number == o.Antipode.Number) return KinRelation.Antipode;
        if (b.Number == o.Occult.Number) return KinRelation.Occult;
        if (b.Number == o.Guide.Number) return KinRelation.Guide;
        if (b.Number == o.Analog.Number) return KinRelation.Analog;
        if (a.SealNo == b.SealNo) return KinRelation.SameSeal;
        if (a.ToneNo == b.ToneNo) return KinRelation.SameTone;
        // Tones are complementary when they add up to 14, for example 1 and 13, or 6 and 8.
        if (a.ToneNo + b.ToneNo == 14) return KinRelation.ComplementTone;
        if (a.Color == b.Color) return KinRelation.SameColor;
        if (a.WavespellNo == b.WavespellNo) return KinRelation.SameWavespell;
        return KinRelation.None;
    }
}
