/*
 * Loads the auspicious-day screen and adds a LifeSpiralCard in the premium edition.
 */
using System.Windows.Controls;
using MayaPro.Presentation.Navigation;

namespace MayaPro.Desktop.Views;

public partial class TakujitsuView : UserControl
{
    public TakujitsuView()
    {
        InitializeComponent();

        // The Premium edition adds the LifeSpiral card.
        if (AppEdition.IsPremium)
        {
            // Index 2 needs Root to already hold at least two children from the markup.
            Root.Children.Insert(2, new LifeSpiralCard());
        }
    }
}
