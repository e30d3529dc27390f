/*
 * Loads the XAML markup for PdfView; there is no other code-behind logic.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class PdfView : UserControl
{
    public PdfView()
    {
        InitializeComponent();
    }
}
