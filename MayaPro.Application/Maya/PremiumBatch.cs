/*
 * Plans a batch export: which kinds to write (from a comma list such as "techo,monthly"; none
 * named means every kind) and which customers to write them for (the requested ids, or everyone,
 * less those whose birth date lies outside the calculable range, who are skipped by name).
 */
using FortuneKit.Domain;
using MayaPro.Application.Operations;

namespace MayaPro.Application.Maya;

/// <summary>一括出力の種別の指定を読む。</summary>
public static class PremiumBatchKinds
{
    /// <summary>
    /// カンマ区切りの種別名（techo / diff / monthly、大文字小文字は問わない）を読む。
    /// 指定が無いとき、または読める名前が一つも無いときは全種別。
    /// </summary>
    public static IReadOnlyList<PremiumBatchKind> Parse(string? csv)
    {
        var kinds = (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => Enum.TryParse<PremiumBatchKind>(x, ignoreCase: true, out var k) && Enum.IsDefined(k) ? k : (PremiumBatchKind?)null)
            .OfType<PremiumBatchKind>()
            .Distinct()
            .ToList();
        return kinds.Count > 0 ? kinds : Enum.GetValues<PremiumBatchKind>();
    }
}

/// <summary>一括出力の対象者 1 名。</summary>
public sealed record PremiumBatchTarget(string CustomerId, string DisplayName, DateOnly BirthDate, Gender Gender);

/// <summary>一括出力の対象者と、生年月日が計算範囲外のため見送った顧客名。</summary>
public sealed record PremiumBatchSelection(IReadOnlyList<PremiumBatchTarget> Targets, IReadOnlyList<string> SkippedNames);

/// <summary>一括出力の対象者を選ぶ。</summary>
public static class PremiumBatchPlanner
{
    /// <summary>
    /// 指定 ID の顧客（指定が無ければ全員）を、並びを保ったまま対象にする。
    /// 生年月日が 1900-01-01〜2100-12-31 の外の顧客は見送り、その名前を返す。
    /// </summary>
    public static PremiumBatchSelection SelectTargets(
        IEnumerable<(string CustomerId, string DisplayName, DateOnly BirthDate, Gender Gender)> customers,
        IReadOnlyList<string>? ids)
    {
        var targets = new List<PremiumBatchTarget>();
        var skipped = new List<string>();
        foreach (var c in customers)
        {
            if (ids is not null && !ids.Contains(c.CustomerId)) continue;
            if (MayaToolsKit.InRange(c.BirthDate)) targets.Add(new PremiumBatchTarget(c.CustomerId, c.DisplayName, c.BirthDate, c.Gender));
            else skipped.Add(c.DisplayName);
        }
        return new PremiumBatchSelection(targets, skipped);
    }
}
