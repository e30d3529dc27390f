/*
 * Request and echo records for a pair reading; the subject also derives a key naming the pair and
 * ruleset.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Application.Compatibility;

public sealed record MayaCompatibilityRequest(
    MayaCompatibilityPerson PersonA,
    MayaCompatibilityPerson PersonB,
    MayaProfileSettings Profile);

public sealed record MayaCompatibilityPerson(ReadingSubject Subject, string? CustomerId = null);

public sealed record MayaCompatibilitySubject(
    MayaCompatibilityPerson PersonA,
    MayaCompatibilityPerson PersonB,
    string ProfileId)
{
    /// <summary>
    /// Person A comes before B, so swapping them changes the key; a missing customer id becomes
    /// "-".
    /// </summary>
    public string SubjectKey
        => $"{PersonA.CustomerId ?? "-"}:{PersonA.Subject.DisplayName}:{PersonA.Subject.BirthDate:O}|{PersonB.CustomerId ?? "-"}:{PersonB.Subject.DisplayName}:{PersonB.Subject.BirthDate:O}|{ProfileId}";
}
