/*
 * Lists the KIN for each birthday from age 0 up to a maximum age. The age 0 entry reuses the
 * primary KIN already resolved for the birth date. Each later age works the number out again from
 * that year's birthday, applying the Feb29Policy and the mode taken from the birth resolution.
 */
using MayaPro.Core.Domain;

namespace MayaPro.Core.Services;

/// <summary>
/// 生年 KIN から年ごとの KIN を数える。
/// 0 歳 = 生年 KIN（解決結果の主たる KIN）、以後は各年の誕生日の KIN。
/// 日本標準では閏年の 2/29・3 月の誕生日を +1 する。
/// </summary>
public sealed class LifeCycleCalculator : ILifeCycleCalculator
{
    private readonly IKinCalculator _kin;

    /// <summary>既定コンストラクタ（KinCalculator）。</summary>
    public LifeCycleCalculator() : this(new KinCalculator()) { }

    /// <summary>KIN 計算器を注入する。</summary>
    public LifeCycleCalculator(IKinCalculator kin) => _kin = kin;

    /// <summary>0〜52 歳の各年の KIN を返す。</summary>
    public IReadOnlyList<YearKin> YearKins(KinResolution birth, DateOnly birthDate, Feb29Policy policy)
        => YearKinsUpTo(birth, birthDate, policy, 52);

    /// <summary>0 歳から maxAge 歳までの各年の KIN を返す。</summary>
    public IReadOnlyList<YearKin> YearKinsUpTo(KinResolution birth, DateOnly birthDate, Feb29Policy policy, int maxAge)
    {
        if (maxAge < 0)
            throw new ArgumentOutOfRangeException(nameof(maxAge), maxAge, "maxAge は 0 以上です。");

        // The list has maxAge + 1 entries, because ages 0 and maxAge are both included.
        var result = new List<YearKin>(maxAge + 1);
        for (var age = 0; age <= maxAge; age++)
        {
            var year = birthDate.Year + age;
            // A 29 February birthday falls on 1 March under Mar01 and on 28
            // February under any other policy. Every other birthday keeps its month and day.
            var effective = BirthdayIn(birthDate, year, policy);
            int number;
            // Age 0 ignores policy and takes birth.Primary, so it always matches the reading
            // Resolve chose.
            if (age == 0)
            {
                number = birth.Primary.Number;  // 生年 KIN。
            }
            else
            {
                var standard = KinCalculator.StrictNumber(effective);          // 真値
                var moved = DateTime.IsLeapYear(year) && effective.Month == 3
                    || DateTime.IsLeapYear(year) && effective.Month == 2 && effective.Day == 29;  // 閏年の 2/29・3 月
                // This is the same +1 shift that Resolve applies: standard % 260 + 1 turns 260
                // into 1. Later years do not go through Resolve's 1900–2100 range check.
                number = birth.Mode == MayaPro.Core.Domain.LeapMode.JpStandard && moved ? standard % 260 + 1 : standard;
            }

            var kin = _kin.FromNumber(number);
            result.Add(new YearKin(age, year, kin, kin.IsGap));
        }

        return result;
    }

    /// <summary>2/29生まれの誕生日が存在しない年は、補正ポリシーに従って移動する。</summary>
    private static DateOnly BirthdayIn(DateOnly birth, int year, Feb29Policy policy)
        => birth.Month == 2 && birth.Day == 29 && !DateTime.IsLeapYear(year)
            ? policy switch
            {
                Feb29Policy.Mar01 => new DateOnly(year, 3, 1),
                _ => new DateOnly(year, 2, 28),
            }
            : new DateOnly(year, birth.Month, birth.Day);
}
