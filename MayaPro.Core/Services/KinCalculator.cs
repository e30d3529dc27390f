/*
 * Maps a Gregorian date to a KIN from 1 to 260 and breaks that KIN into seal, tone, colour,
 * wavespell, castle and gap flag. Resolve checks the date range, gets the leap-free day count from
 * StrictNumber, and may shift it by one for 29 February and for March of leap years. It returns
 * both readings when they differ. OracleCalculator and LifeCycleCalculator build their Kin values
 * through FromNumber.
 */
using MayaPro.Core.Domain;

namespace MayaPro.Core.Services;

/// <summary>
/// KIN（ツォルキン）計算。
/// 基準日からの通日差（2/29 は数えない）に 33 を足して 1..260 に折り返し、
/// 閏年の 2/29・3 月はモードにより +1。基準 1987/7/26 は KIN 34。
/// </summary>
public sealed class KinCalculator : IKinCalculator
{
    /// <summary>受け付ける日付範囲（下限）。</summary>
    public static readonly DateOnly MinDate = new(1900, 1, 1);
    /// <summary>受け付ける日付範囲（上限）。</summary>
    public static readonly DateOnly MaxDate = new(2100, 12, 31);

    /// <summary>イジチュンを参照できる年の下限。</summary>
    public const int LookupFirstYear = 1910;

    /// <summary>イジチュンを参照できる年の上限。</summary>
    public const int LookupLastYear = 2065;

    /// <summary>
    /// The reference day for StrictNumber's day difference. Both sides of that difference subtract
    /// 29 February counts from this same date.
    /// </summary>
    private static readonly DateOnly Base = new(1987, 7, 26);

    /// <summary>
    /// A copy of the master's gap KINs, taken once so that FromNumber can test membership quickly.
    /// </summary>
    private readonly HashSet<int> _gap;

    /// <summary>欠番判定に既定のマヤ暦マスタを参照する。</summary>
    public KinCalculator() : this(MayaMasterProvider.Default) { }

    /// <summary>マスタ注入版。</summary>
    public KinCalculator(IMayaMasterProvider master) => _gap = master.GapKins.ToHashSet();

    /// <summary>日付と閏日の扱いから KIN を解決する。範囲外の日付は例外。</summary>
    public KinResolution Resolve(DateOnly date, LeapMode mode)
    {
        if (date < MinDate || date > MaxDate)
            throw new ArgumentOutOfRangeException(nameof(date), date,
                "受け付け範囲は 1900-01-01〜2100-12-31 です。");

        var standard = StrictNumber(date);
        // True only for 29 February and for days in March of a leap year. Every other date has one
        // reading, and alternate is null for it.
        var isLeapAffected = DateTime.IsLeapYear(date.Year)
            && (date.Month == 3 || (date.Month == 2 && date.Day == 29));
        var adjusted = isLeapAffected ? Wrap(standard + 1) : standard;

        // JpStandard takes the shifted value as primary and keeps the unshifted one as alternate.
        // Any other mode swaps the two.
        var primary = mode == LeapMode.JpStandard ? adjusted : standard;
        var alternate = mode == LeapMode.JpStandard ? standard : adjusted;

        return new KinResolution(
            FromNumber(primary),
            isLeapAffected ? FromNumber(alternate) : null,
            mode,
            isLeapAffected,
            IsOutsideLookupRange: date.Year < LookupFirstYear || date.Year > LookupLastYear);
    }

    /// <summary>
    /// 日付→KIN の真値。基準日（KIN 34）からの通日差から、
    /// その間の 2/29 の日数を除いて求める。
    /// </summary>
    public static int StrictNumber(DateOnly date)
    {
        // Subtracting each date's 29 February count makes the two dates count only non-leap days
        // between them. The double modulo keeps dates before the base inside 1..260.
        var diff = date.DayNumber - Base.DayNumber - (Feb29Count(date) - Feb29Count(Base));
        return ((33 + diff) % 260 + 260) % 260 + 1;
    }

    /// <summary>その日までに 2/29 が「数えられた回数」。2/29 自身の日は +1 として計上する。</summary>
    private static int Feb29Count(DateOnly date)
    {
        // F(n) counts the Gregorian leap years from 1 to n, e.g. F(1999) = 499-19+4 = 484. For
        // 2000-03-01 the count is therefore 485.
        static int F(int n) => n / 4 - n / 100 + n / 400;
        var c = F(date.Year - 1);
        if (DateTime.IsLeapYear(date.Year) && (date.Month >= 3
            || (date.Month == 2 && date.Day == 29))) c++;
        return c;
    }

    /// <summary>
    /// Folds any integer into 1..260. For example, Wrap(261) gives 1, which is how a +1 shift past
    /// 260 wraps around.
    /// </summary>
    private static int Wrap(int n) => ((n - 1) % 260 + 260) % 260 + 1;

    /// <inheritdoc/>
    public Kin FromNumber(int number)
    {
        if (number is < 1 or > 260)
            throw new ArgumentOutOfRangeException(nameof(number), number, "KINは1〜260です。");

        // For KIN 33: seal 13, tone 7, colour 13%4 = 1, wavespell 32/13+1 = 3, castle 32/52+1 = 1.
        var sealNo = (number - 1) % 20 + 1;
        var toneNo = (number - 1) % 13 + 1;
        return new Kin(
            number,
            sealNo,
            toneNo,
            (MayaPro.Core.Domain.Color)(sealNo % 4),
            (number - 1) / 13 + 1,
            (number - 1) / 52 + 1,
            _gap.Contains(number));
    }
}
