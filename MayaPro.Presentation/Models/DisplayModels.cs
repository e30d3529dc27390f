/*
 * Immutable records hold detail lines, rule-set comparisons and pair scores; SelectableMember
 * wraps a customer with a generated, change-notifying IsSelected flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace MayaPro.Presentation.Models;

public sealed record DetailLine(string Label, string Value);

public sealed record RuleSetComparisonRow(
    string DisplayName,
    string BirthKinSummary,
    string YearKinSummary,
    string DayKinSummary,
    string DifferenceMemo);

public sealed record GroupPairRow(
    string NameA,
    string NameB,
    int Score,
    string Label,
    string RelationLabel);

public sealed partial class SelectableMember : ObservableObject
{
    public SelectableMember(CustomerListItem customer)
    {
        Customer = customer;
    }

    public CustomerListItem Customer { get; }
    public string DisplayName => Customer.DisplayName;
    /// <summary>
    /// The date in year/month/day order and the gender label are joined by a middle dot; the slash
    /// becomes the current culture's date separator.
    /// </summary>
    public string BirthLabel => $"{Customer.BirthDate:yyyy/MM/dd}・{Customer.GenderLabel}";

    [ObservableProperty]
    private bool _isSelected;
}
