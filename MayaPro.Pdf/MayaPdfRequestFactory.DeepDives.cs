/*
 * Which deep-dive sections each report kind carries: the reading groups for the standard, summary
 * and 52-year reports, the lifetime groups for the lifetime report and the compatibility group for
 * the compatibility report. The document's own order is kept.
 */
using MayaPro.Application.Readings;

namespace MayaPro.Pdf;

public static partial class MayaPdfRequestFactory
{
    private static readonly MayaDeepDiveGroup[] ReadingGroups =
    [
        MayaDeepDiveGroup.Oracle, MayaDeepDiveGroup.Theme, MayaDeepDiveGroup.Foundation,
        MayaDeepDiveGroup.Year, MayaDeepDiveGroup.Month, MayaDeepDiveGroup.Day,
    ];

    /// <summary>出力の種類に載せる深掘りの節を、文書の順のまま選ぶ。</summary>
    public static IEnumerable<MayaDeepDive> SelectDeepDives(IReadOnlyList<MayaDeepDive> dives, MayaDeepDiveTarget target)
    {
        MayaDeepDiveGroup[] groups = target switch
        {
            MayaDeepDiveTarget.Lifetime => [MayaDeepDiveGroup.LifetimeRelation, MayaDeepDiveGroup.LifetimeStage],
            MayaDeepDiveTarget.Compatibility => [MayaDeepDiveGroup.Compat],
            _ => ReadingGroups,
        };
        return (dives ?? []).Where(d => groups.Contains(d.Group));
    }
}
