/*
 * Loads the XAML markup for MasterView; there is no other code-behind logic.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class MasterView : UserControl
{
    public MasterView()
    {
        InitializeComponent();
    }
}
