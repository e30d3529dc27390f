/*
 * Code-behind for a card control; its constructor only loads its markup.
 */
using System.Windows.Controls;

namespace MayaPro.Desktop.Views;

public partial class LifeSpiralCard : UserControl
{
    public LifeSpiralCard()
    {
        InitializeComponent();
    }
}
