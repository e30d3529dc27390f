/*
 * Code-behind for the two-person reading view; it only loads markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>二人鑑定ビュー。</summary>
public partial class CompatibilityView : UserControl
{
    public CompatibilityView()
    {
        InitializeComponent();
    }
}
