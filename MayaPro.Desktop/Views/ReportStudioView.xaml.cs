/*
 * Loads the XAML markup for ReportStudioView; there is no other code-behind logic.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class ReportStudioView : UserControl
{
    public ReportStudioView()
    {
        InitializeComponent();
    }
}
