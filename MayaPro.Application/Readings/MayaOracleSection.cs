/*
 * Groups an intro text with a read-only list of oracle points, shown in list order.
 */
using System.Collections.Generic;

namespace MayaPro.Application.Readings;

public sealed record MayaOracleSection
{
    public required string IntroText { get; init; }

    public required IReadOnlyList<MayaOraclePoint> Points { get; init; }
}
