/*
 * Code-behind for the dashboard view; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
