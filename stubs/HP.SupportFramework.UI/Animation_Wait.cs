// Stand-in for the framework's HP.SupportFramework.UI wait animation, which can't be had: an indeterminate progress bar.
using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Controls.Animations
{
    public class Animation_Wait : UserControl
    {
        public Animation_Wait()
        {
            Content = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 8 };
        }
    }
}
