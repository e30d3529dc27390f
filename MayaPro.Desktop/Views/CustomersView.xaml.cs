/*
 * Code-behind for the customer list view; it only loads its markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>鑑定対象者ビュー。</summary>
public partial class CustomersView : UserControl
{
    public CustomersView()
    {
        InitializeComponent();
    }
}
