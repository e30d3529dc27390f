/*
 * Loads the XAML markup for SettingsView; there is no other code-behind logic.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
