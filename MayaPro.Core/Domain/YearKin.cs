using FortuneKit.Domain;

namespace MayaPro.Core.Domain;

/// <summary>年齢ごとの周期 KIN。</summary>
public sealed record YearKin(int Age, int Year, Kin Kin, bool IsGap);
