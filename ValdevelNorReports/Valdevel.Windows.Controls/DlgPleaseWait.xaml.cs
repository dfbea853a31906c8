/*
 * Shows a wait dialog whose text, progress bar mode and Cancel button are set by its owner.
 * Pressing Cancel only raises CancelClick, so stopping the run and closing the dialog are left to
 * whoever handles that event.
 */
using System.Windows;

namespace Valdevel.Windows.Controls
{
    /// <summary>
    /// Shows a text and a progress bar while a run goes on, with an optional Cancel button.
    /// </summary>
    public partial class DlgPleaseWait : Window
    {
        public event RoutedEventHandler CancelClick;

        public DlgPleaseWait()
        {
            InitializeComponent();
        }

        public string PleaseWaitText
        {
            get { return PleaseWaitTextBlock.Text; }
            set { PleaseWaitTextBlock.Text = value; }
        }

        public bool IsProgressBarIndeterminate
        {
            get { return WaitProgressBar.IsIndeterminate; }
            set { WaitProgressBar.IsIndeterminate = value; }
        }

        public bool IsCancelButtonVisible
        {
            get { return CancelButton.Visibility == Visibility.Visible; }
            // A hidden button is Collapsed, so it takes no layout space.
            set { CancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelClick?.Invoke(this, e);
        }
    }
}
