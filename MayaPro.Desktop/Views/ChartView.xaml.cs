/*
 * Code-behind for a chart view whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class ChartView : UserControl
{
    public ChartView()
    {
        InitializeComponent();
    }
}
