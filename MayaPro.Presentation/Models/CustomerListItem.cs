namespace MayaPro.Presentation.Models;

/// <summary>客先リストの 1 行。</summary>
public sealed record CustomerListItem(string CustomerId, string DisplayName, string Kana, DateOnly BirthDate, TimeOnly? BirthTime, string GenderLabel, string LastReading);
