// Stand-in for the framework's HP.SupportFramework.UI ButtonTransparent, which can't be had: a button with no background or border.
using System.Windows.Controls;
using System.Windows.Media;

namespace IXVEVO.SupportFramework.UI.Controls
{
    public class ButtonTransparent : Button
    {
        public ButtonTransparent()
        {
            Background = Brushes.Transparent;
            BorderThickness = new System.Windows.Thickness(0);
        }
    }
}
