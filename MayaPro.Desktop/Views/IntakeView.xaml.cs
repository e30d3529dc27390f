/*
 * Code-behind for the intake interview screen; it only loads markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>問診画面。</summary>
public partial class IntakeView : UserControl
{
    public IntakeView()
    {
        InitializeComponent();
    }
}
