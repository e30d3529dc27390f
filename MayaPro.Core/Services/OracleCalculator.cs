/*
 * Finds the four related KINs for a KIN. Each one is built either from a seal and tone pair or
 * from simple arithmetic on the KIN number.
 */
using MayaPro.Core.Domain;

namespace MayaPro.Core.Services;

/// <summary>
/// オラクル（対応KIN 4種）計算。
/// 21×14 の（印,調）→KIN 逆引き表で引く。
/// </summary>
public sealed class OracleCalculator : IOracleCalculator
{
    private readonly IKinCalculator _kin;

    /// <summary>既定コンストラクタ（KinCalculator を内部で使う）。</summary>
    public OracleCalculator() : this(new KinCalculator())
    {
    }

    /// <summary>
    /// Row 0 and column 0 are never filled, so seal and tone numbers can index the table directly.
    /// </summary>
    private readonly int[,] _byPair = new int[21, 14];

    /// <summary>
    /// （印,調）→KIN 逆引きを生成時に一度だけ構築する。
    /// </summary>
    /// <param name="kin">KIN 計算器。</param>
    public OracleCalculator(IKinCalculator kin)
    {
        _kin = kin;
        // Because 20 and 13 share no factor, each pair of seal and tone occurs exactly once in
        // 1..260, so every cell from [1,1] to [20,13] is written once.
        for (var n = 1; n <= 260; n++)
            _byPair[(n - 1) % 20 + 1, (n - 1) % 13 + 1] = n;
    }

    /// <summary>
    /// 調ごとのガイド印のオフセット（自分の印番号に加える値）。
    /// </summary>
    /// <param name="tone">調番号（1..13）。</param>
    /// <returns>印行オフセット (mod 20)。</returns>
    public static int GuideOffset(int tone) => tone switch
    {
        1 or 6 or 11 => 0,
        2 or 7 or 12 => 12,
        3 or 8 or 13 => 4,
        4 or 9 => 16,
        5 or 10 => 8,
        _ => throw new ArgumentOutOfRangeException(nameof(tone)),
    };

    private static int WrapSeal(int s) => ((s - 1) % 20 + 20) % 20 + 1;

    /// <summary>
    /// KIN に対するオラクル 4 種（ガイド／類似／反対／神秘）を算出する。
    /// </summary>
    public Oracle For(Kin kin)
    {
        var ownSeal = kin.SealNo;
        var ownTone = kin.ToneNo;

        // For seal 13 and tone 7 the offset is 12, giving (13+12-1)%20+1 = 5. The guide is then
        // the KIN with seal 5 and the same tone 7.
        var guideSeal = (ownSeal + GuideOffset(ownTone) - 1) % 20 + 1;
        var guideNumber = _byPair[guideSeal, ownTone];

        // 類似＝印の和が 19。WrapSeal brings 19 - seal back into 1..20. For example, seal 13
        // gives 6, and seal 19 gives 0, which wraps to 20.
        var analogSeal = WrapSeal(19 - ownSeal);
        var analogNumber = _byPair[analogSeal, ownTone];

        // 反対＝KIN を 130 ずらした KIN（1..260 に収める）。
        var antipodeNumber = kin.Number <= 130 ? kin.Number + 130 : kin.Number - 130;
        // 神秘＝Mirrors the number inside 1..260, e.g. 33 becomes 228. The antipode line above
        // moves it half a cycle, e.g. 33 becomes 163.
        var occultNumber = 261 - kin.Number;

        return new Oracle(
            kin,
            _kin.FromNumber(guideNumber),
            _kin.FromNumber(analogNumber),
            _kin.FromNumber(antipodeNumber),
            _kin.FromNumber(occultNumber));
    }
}
