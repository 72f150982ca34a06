/*
 * Exposes the title, description and visibility of the overlay's named elements as properties, so
 * callers set them without reaching into its XAML; each property reads and writes the element
 * directly and keeps no copy.
 */
using System.Windows;

namespace DorroNo
{
    /// <summary>
    /// The wait overlay shown over the content while a page's action runs
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        public FeedbackWindow()
        {
            InitializeComponent();
        }

        public string DynamicInvokeTitle
        {
            get { return dynamicInvokeTitle.Text; }
            set { dynamicInvokeTitle.Text = value; }
        }

        public string DynamicInvokeDescription
        {
            get { return dynamicInvokeDescription.Text; }
            set { dynamicInvokeDescription.Text = value; }
        }

        /// <summary>
        /// ShowDynamicInvokeInfo and ShowFeedbackInfo toggle two separate elements, so each can be
        /// shown or hidden on its own.
        /// </summary>
        public Visibility ShowDynamicInvokeInfo
        {
            get { return dynamicInvokeInfo.Visibility; }
            set { dynamicInvokeInfo.Visibility = value; }
        }

        public Visibility ShowFeedbackInfo
        {
            get { return feedbackInfo.Visibility; }
            set { feedbackInfo.Visibility = value; }
        }
    }
}
