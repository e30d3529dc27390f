/*
 * Identifies whom a reading is for and derives a pipe-joined key from every field.
 */
using System;
using FortuneKit.Domain;

namespace MayaPro.Application.Readings;

public sealed record MayaSubject(
    string DisplayName,
    string? CustomerId,
    DateOnly BirthDate,
    DateOnly BaseDate,
    string ProfileId,
    Gender Gender)
{
    /// <summary>
    /// A null CustomerId becomes "-", and both dates render as yyyy-MM-dd.
    /// </summary>
    public string SubjectKey => $"{CustomerId ?? "-"}|{DisplayName}|{BirthDate:O}|{BaseDate:O}|{ProfileId}|{Gender}";
}
