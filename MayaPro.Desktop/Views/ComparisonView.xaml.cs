/*
 * Code-behind for the comparison screen; the constructor just loads its markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>比較画面。</summary>
public partial class ComparisonView : UserControl
{
    public ComparisonView()
    {
        InitializeComponent();
    }
}
