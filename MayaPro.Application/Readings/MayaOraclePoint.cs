/*
 * One oracle reading point: a role label, an optional alias, a card with its seal keyword and
 * nature, and the reading text. Only AliasLabel may be left unset.
 */
using MayaPro.Core;

namespace MayaPro.Application.Readings;

/// <summary>
/// オラクル節に表示する 1 点。
/// </summary>
public sealed record MayaOraclePoint
{
    public required string RoleLabel { get; init; }

    public string? AliasLabel { get; init; }

    public required MayaKinCard Card { get; init; }

    public required string SealKeyword { get; init; }

    public required string SealNature { get; init; }

    public required string ReadingText { get; init; }
}
