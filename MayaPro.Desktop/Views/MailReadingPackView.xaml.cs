/*
 * Code-behind for the mail reading tab; the constructor only loads its markup.
 */
using MayaPro.Presentation.ViewModels;
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

/// <summary>メール鑑定タブ。</summary>
public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView()
    {
        InitializeComponent();
    }
}
