/*
 * Converts a Gregorian date into the classic Long Count, Tzolkin and Haab values. It does this by
 * turning the date into a Julian day number and counting days from the correlation constant.
 */
using MayaPro.Core.Domain;

namespace MayaPro.Core.Services;

/// <summary>
/// 参考：グレゴリオ暦→古典マヤ暦（長期暦・ツォルキン・ハアブ、GMT 584283）。
/// </summary>
public sealed class ClassicMayaConverter : IClassicMayaConverter
{
    public const long GmtCorrelation = 584283L;

    private static readonly string[] DayNames =
    [
        "Imix", "Ik", "Akbal", "Kan", "Chicchan", "Cimi", "Manik", "Lamat", "Muluc", "Oc",
        "Chuen", "Eb", "Ben", "Ix", "Men", "Cib", "Caban", "Etznab", "Cauac", "Ahau",
    ];

    private static readonly string[] HaabMonths =
    [
        "Pop", "Wo", "Sip", "Zotz", "Sek", "Xul", "Yaxk'in", "Mol", "Ch'en",
        "Yax", "Sac", "Keh", "Mak", "K'ank'in", "Muwan", "Pax", "K'ayab",
        "Kumk'u", "Wayeb",
    ];

    /// <summary>ユリウス通日（JDN）を返す（DayNumber + 1,721,426）。</summary>
    public static long JulianDayNumber(DateOnly date) => date.DayNumber + 1_721_426;

    /// <inheritdoc/>
    public ClassicMayaDate Convert(DateOnly date)
    {
        var jdn = JulianDayNumber(date);
        var d = jdn - GmtCorrelation;

        // 長期暦。baktun は床除算、以下は剰余の整数除算。
        var baktun = (int)Math.Floor(d / 144_000.0);
        // Because baktun is rounded down, rem is never negative. For example, d = -1 gives baktun
        // -1, katun 19, tun 19, uinal 17 and kin 19.
        var rem = d - baktun * 144_000L;
        var katun = (int)(rem / 7_200);
        rem %= 7_200;
        var tun = (int)(rem / 360);
        rem %= 360;
        var uinal = (int)(rem / 20);
        var kin = (int)(rem % 20);

        // The double modulo keeps the results non-negative for days before the correlation day.
        // The number falls in 1..13 and the day-name index in 0..19.
        var tzolkinNumber = (int)(((d + 3) % 13 + 13) % 13) + 1;
        var tzolkinDayIndex = (int)(((d + 19) % 20 + 20) % 20);

        // haabOrd is in 0..364. Dividing by 20 gives a month index from 0 to 18, and index 18 can
        // only hold days 0 to 4.
        var haabOrd = (int)(((d + 348) % 365 + 365) % 365);

        return new ClassicMayaDate(
            jdn,
            new LongCount(baktun, katun, tun, uinal, kin),
            new TzolkinClassic(tzolkinNumber, tzolkinDayIndex + 1, DayNames[tzolkinDayIndex]),
            new Haab(haabOrd % 20, haabOrd / 20, HaabMonths[haabOrd / 20]));
    }
}
