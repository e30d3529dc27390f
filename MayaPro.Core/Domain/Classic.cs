/*
 * Classical Maya date records, each with display text, bundled into one combined date record.
 */
namespace MayaPro.Core.Domain;
/// <summary>
/// Yellow is 0 while the others run 1 to 3, so a remainder modulo 4 maps directly onto a member.
/// </summary>
public enum Color { Red=1, White=2, Blue=3, Yellow=0 }
public sealed record LongCount(int Baktun, int Katun, int Tun, int Uinal, int Kin)
{
    public override string ToString() => $"{Baktun}.{Katun}.{Tun}.{Uinal}.{Kin}";
}
public sealed record TzolkinClassic(int Number, int DayIndex, string DayName)
{
    public override string ToString() => $"{Number} {DayName}";
}
public sealed record Haab(int Day, int MonthIndex, string MonthName)
{
    public override string ToString() => $"{Day} {MonthName}";
}
public sealed record ClassicMayaDate(long Jdn, LongCount LongCount, TzolkinClassic Tzolkin, Haab Haab);
