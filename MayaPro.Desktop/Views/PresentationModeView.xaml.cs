/*
 * Loads the XAML markup for PresentationModeView; there is no other code-behind logic.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class PresentationModeView : UserControl
{
    public PresentationModeView()
    {
        InitializeComponent();
    }
}
