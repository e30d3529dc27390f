/*
 * Loads the XAML markup for RuleSetSettingsView; there is no other code-behind logic.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class RuleSetSettingsView : UserControl
{
    public RuleSetSettingsView()
    {
        InitializeComponent();
    }
}
