/*
 * Immutable value record tying a wavespell and seal number to a date range.
 */
namespace MayaPro.Core.Domain;
public sealed record MonthWave(int WavespellNo, int SealNo, DateOnly From, DateOnly To, int DayCount, int GapDayCount);
