// Stand-in for the framework's customer feedback dialog, which can't be had: a plain message box that names the context.
using System.Windows;

namespace IXVEVO.SupportFramework
{
    public class CustomerFeedback
    {
        public void LaunchCustomerFeedback(string context)
        {
            MessageBox.Show("Customer feedback: " + context, "Feedback");
        }
    }
}
