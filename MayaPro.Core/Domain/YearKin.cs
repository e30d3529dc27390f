using FortuneKit.Domain;

namespace MayaPro.Core.Domain;

/// <summary>연령별 주기 kin.</summary>
public sealed record YearKin(int Age, int Year, Kin Kin, bool IsGap);
