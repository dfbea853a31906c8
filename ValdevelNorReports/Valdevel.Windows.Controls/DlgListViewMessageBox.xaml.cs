/*
 * Shows InfoText above a one-column list bound to Items. A double-click hands the selected line to
 * Process.Start only when that exact string is in the reports list given to the constructor, so
 * any other line does nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valdevel.Windows.Controls
{
    /// <summary>
    /// A text above a one-column list; a double-click on a line that is one of the reports opens
    /// that report with the shell.
    /// </summary>
    public partial class DlgListViewMessageBox : Window
    {
        /// <summary>
        /// Kept by reference and matched by exact, case-sensitive string equality, so a line must
        /// equal a report path character for character to open.
        /// </summary>
        readonly IList<string> m_Reports;

        public DlgListViewMessageBox(IList<string> reports)
        {
            InitializeComponent();
            m_Reports = reports;
        }

        public string InfoText
        {
            get { return InfoTextBlock.Text; }
            set { InfoTextBlock.Text = value; }
        }

        public ObservableCollection<string> Items
        {
            get { return (ObservableCollection<string>)ItemsListView.ItemsSource; }
            set { ItemsListView.ItemsSource = value; }
        }

        public string Column1HeaderText
        {
            // Needs the list view's View to be a GridView with at least one column, or the cast or
            // index throws.
            get { return (string)((GridView)ItemsListView.View).Columns[0].Header; }
            set { ((GridView)ItemsListView.View).Columns[0].Header = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ItemsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The selection decides which line opens, not the point clicked; it is null when
            // nothing is selected.
            string item = ItemsListView.SelectedItem as string;
            if (item != null && m_Reports.Contains(item))
            {
                Process.Start(item);
            }
        }
    }
}
