using MayaPro.Application.Readings;
using MayaPro.Core.Domain;

namespace MayaPro.Application.Operations;

/// <summary>UI 用のウェーブスペル表の 1 行。</summary>
public sealed record MayaTechoWaveRow(
    int WavespellNo,
    string WaveLabel,
    string SealName,
    string ColorName,
    int StartKin,
    int EndKin,
    string Keyword,
    string RelationLabel);

/// <summary>月表示モードの 1 ウェーブ投影。</summary>
public sealed record MayaTechoMonthWave(
    string WaveLabel,
    string SealName,
    string ColorName,
    string PeriodLabel,
    int DayCount,
    int GapDayCount,
    string RelationLabel);
