/*
 * Holds one chapter entry for the report table of contents, where only IsEnabled can change and
 * fixed entries are shown dimmed and non-editable.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace MayaPro.Presentation.ViewModels;

/// <summary>鑑定書の章目次の1行。オンオフは任意章のみ可能（固定章はIsFixedが真）。</summary>
public sealed partial class ReportChapterItem : ObservableObject
{
    [ObservableProperty]
    private bool _isEnabled;

    public ReportChapterItem(string key, string displayName, string description, bool isEnabled, bool isFixed = false)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        // Sets the backing field directly, so construction raises no change notification.
        _isEnabled = isEnabled;
        IsFixed = isFixed;
    }

    public string Key { get; }

    public string DisplayName { get; }

    public string Description { get; }

    public bool IsFixed { get; }

    /// <summary>
    /// CanEdit and RowOpacity derive from IsFixed, which is set once, so they need no notification.
    /// </summary>
    public bool CanEdit => !IsFixed;

    public double RowOpacity => IsFixed ? 0.6 : 1.0;
}
