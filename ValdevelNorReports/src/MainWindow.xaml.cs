/*
 * Hosts the main window in one of two modes, chosen by the command-line GuiLevel. At level 3 the
 * user browses folders with a breadcrumb, the measurements found in the chosen folder fill a
 * grouped, sortable list, and a report can be generated for the selected item. The last folder is
 * kept in the registry between runs. At any other level the window is shrunk to nothing and, once
 * loaded, generates an Excel report straight from the command-line arguments, then shuts the
 * application down. Both paths create a ReportGenerator and react to its Progressing and Finished
 * events, which drive the wait dialog and the result list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.ComponentModel;

using ActiproSoftware.Windows;
using Microsoft.Win32;
using Valdevel.Windows.Controls;

using Valdevel.Tools;


using Valdevel.Windows.Infrastructure;


using LibraryResources = Valdevel.Windows.ResourceLibrary.Resources;

namespace Valdevel.NorReports
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Folder shown in the breadcrumb; it is read from the registry at startup, updated on
        /// every path change and written back when the window closes.
        /// </summary>
        public string CurrentFolder { get; set; }

        /// <summary>
        /// Start folder for the breadcrumb; it is cleared when the stored folder no longer exists
        /// on disk.
        /// </summary>
        string _initialCurrentFolder = null;
        /// <summary>
        /// Source list behind the view; it is refilled on every folder change and cleared for the
        /// Computer and Network roots.
        /// </summary>
        private ObservableCollection<SearchResultItem> _measurements = new ObservableCollection<SearchResultItem>();
        /// <summary>
        /// Wraps the measurements so that grouping and sorting live in the view and the collection
        /// itself is never reordered.
        /// </summary>
        private CollectionViewSource _measurementsCollectionViewSource = new CollectionViewSource();
        /// <summary>
        /// Remembered so that a second click on the same header flips the direction and a click on
        /// another header clears the old arrow.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private System.ComponentModel.ListSortDirection _lastSortDirection = ListSortDirection.Ascending;

        private NorReportsCommandArgs _commandArgs = null;
        /// <summary>
        /// Replaced by a new instance for each report run, from either the command line or the
        /// button.
        /// </summary>
        private ReportGenerator _reportGenerator = null;
        private DlgPleaseWait _dlgPleaseWait = null;


        public MainWindow()
        {
            InitializeComponent();

            _commandArgs = (Application.Current as App).CommandLineArgs;

            // Level 3 is the only level with the browsing UI; the list setup below is skipped at
            // every other level.
            if (_commandArgs.GuiLevel == 3)
            {
                LoadSettings();

                _initialCurrentFolder = CurrentFolder;
                if (string.IsNullOrEmpty(_initialCurrentFolder) == false && Directory.Exists(_initialCurrentFolder) == false)
                {
                    _initialCurrentFolder = null;
                }
                _initialCurrentFolder = _initialCurrentFolder.AddString("\\");



                LocationBreadcrumb.SelectedPathChanged += new EventHandler<StringPropertyChangedRoutedEventArgs>(LocationBreadcrumb_SelectedPathChanged);


                _measurementsCollectionViewSource.Source = _measurements;
                // Items are grouped by mode name; the two sort descriptions give the initial order
                // of mode, then name, within the groups.
                _measurementsCollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("Measurement.ModeName"));
                _measurementsCollectionViewSource.SortDescriptions.Add(new SortDescription("Measurement.ModeName", ListSortDirection.Ascending));
                _measurementsCollectionViewSource.SortDescriptions.Add(new SortDescription("Measurement.Name", ListSortDirection.Ascending));

                Binding objectDataProviderBinding = new Binding()
                {
                    Source = _measurementsCollectionViewSource
                };
                MeasurementsListView.SetBinding(ListView.ItemsSourceProperty, objectDataProviderBinding);

                MeasurementsListView.SelectedIndex = -1;
            }
            else
            {
                // At the other levels the window is kept but shrunk to zero size with no border,
                // so only the dialogs opened later can be seen.
                this.WindowStyle = WindowStyle.None;
                this.Width = 0;
                this.Height = 0;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_commandArgs.GuiLevel == 3)
            {
                // The folder checked in the constructor becomes both the selected path and the
                // backup path of the breadcrumb.
                LocationBreadcrumb.SelectedPath = _initialCurrentFolder;
                LocationBreadcrumb.BackupPath = _initialCurrentFolder;
            }
            else
            {
                _commandArgs = (Application.Current as App).CommandLineArgs;
                // Level 0 shows no dialog at all; level 1 adds the wait dialog; level 2 and above
                // also add a cancel button and the final result list.
                if (_commandArgs.GuiLevel > 0)
                {
                    _dlgPleaseWait = new DlgPleaseWait();
                    _dlgPleaseWait.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    _dlgPleaseWait.Show();
                    _dlgPleaseWait.PleaseWaitText = "Generating report. Please wait...";
                    _dlgPleaseWait.IsProgressBarIndeterminate = true;
                    if (_commandArgs.GuiLevel > 1)
                    {
                        _dlgPleaseWait.IsCancelButtonVisible = true;
                        _dlgPleaseWait.CancelClick += new RoutedEventHandler(DlgPleaseWait_CancelClick);
                    }
                }

                _reportGenerator = new ReportGenerator((Application.Current as App).NorReportsLog);
                _reportGenerator.Progressing += new EventHandler<ReportGeneratorProgressingEventArgs>(ReportGenerator_Progressing);
                _reportGenerator.Finished += new EventHandler<ReportGeneratorFinishedEventArgs>(ReportGenerator_Finished);
                // Generation is started straight from Loaded, with the file names and destination
                // taken from the command line.
                _reportGenerator.GenerateExcelReport(_commandArgs);
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            LocationBreadcrumb.OnParentWindowLocationChanged();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            LocationBreadcrumb.OnParentWindowDeactivated();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // In the command-line modes CurrentFolder is never loaded or set, so SaveSettings
            // writes nothing.
            this.SaveSettings();
        }

        void DlgPleaseWait_CancelClick(object sender, RoutedEventArgs e)
        {
            _reportGenerator.Cancel();
        }

        private void ReportGenerator_Progressing(object sender, ReportGeneratorProgressingEventArgs e)
        {
            if (_commandArgs.GuiLevel > 0)
            {
                string text = "Generating report. Please wait...";
                // A negative index leaves only the base text; otherwise the index is shown
                // one-based, so index 0 of 5 items reads "Processing file 1 of 5."
                if (e.CurrentItemIndex >= 0)
                {
                    text += string.Format("\nProcessing file {0} of {1}.", e.CurrentItemIndex + 1, e.ItemCount);
                }
                _dlgPleaseWait.PleaseWaitText = text;
            }
        }


        private void ReportGenerator_Finished(object sender, ReportGeneratorFinishedEventArgs e)
        {
            // Detaches this handler from the generator that just finished, so that generator
            // cannot call it again.
            _reportGenerator.Finished -= new EventHandler<ReportGeneratorFinishedEventArgs>(ReportGenerator_Finished);

            if (_commandArgs.GuiLevel > 0)
            {
                _dlgPleaseWait.Close();

                if (_commandArgs.GuiLevel > 1)
                {
                    // The list holds the reports first, then a Messages heading, then each error;
                    // with 2 reports and 1 error it has 4 entries.
                    ObservableCollection<string> items = new ObservableCollection<string>();
                    if (e.Reports.Count > 0)
                    {
                        for (int i_item = 0; i_item < e.Reports.Count; i_item++)
                        {
                            items.Add(e.Reports[i_item]);
                        }
                    }
                    if (e.Errors.Count > 0)
                    {
                        items.Add(LibraryResources.Messages);
                        for (int i_item = 0; i_item < e.Errors.Count; i_item++)
                        {
                            items.Add(e.Errors[i_item]);
                        }
                    }

                    string infoText = LibraryResources.GeneratingReportFinished;
                    if (e.Cancelled)
                    {
                        infoText += "\nCancelled!\n";
                    }

                    DlgListViewMessageBox dlgListViewMessageBox = new DlgListViewMessageBox(e.Reports)
                    {
                        InfoText = infoText,
                        Items = items,
                        Column1HeaderText = LibraryResources.GeneratedReports
                    };
                    dlgListViewMessageBox.ShowDialog();
                }
            }

            // Only the browsing mode keeps running; every other level exits with code 0 once the
            // list is closed, even after a cancel or errors.
            if (_commandArgs.GuiLevel != 3)
            {
                Application.Current.Shutdown(0);
            }
        }

        /// <summary>
        /// Reuses the command-line argument object, replacing its file list with the one selected
        /// file; with nothing selected the click does nothing.
        /// </summary>
        void GenerateReportButton_Click(object sender, RoutedEventArgs e)
        {
            SearchResultItem searchResultItem = MeasurementsListView.SelectedItem as SearchResultItem;
            if (searchResultItem != null)
            {
                _commandArgs.FileNames = new string[] { searchResultItem.FileName };
                // The destination is a fixed folder, created before the generator starts writing
                // to it.
                _commandArgs.ReportDestinationFolder = "c:\\temp";
                Valdevel.Tools.Extension.CreateDirectory(_commandArgs.ReportDestinationFolder);



                // Unlike the command-line path, no cancel handler is attached here, but Finished
                // still shows the result list because level 3 is above 1.
                _dlgPleaseWait = new DlgPleaseWait();
                _dlgPleaseWait.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _dlgPleaseWait.Show();
                _dlgPleaseWait.PleaseWaitText = "Generating report. Please wait...";
                _dlgPleaseWait.IsProgressBarIndeterminate = true;

                _reportGenerator = new ReportGenerator((Application.Current as App).NorReportsLog);
                _reportGenerator.Progressing += new EventHandler<ReportGeneratorProgressingEventArgs>(ReportGenerator_Progressing);
                _reportGenerator.Finished += new EventHandler<ReportGeneratorFinishedEventArgs>(ReportGenerator_Finished);
                _reportGenerator.GenerateExcelReport(_commandArgs);
            }
        }

        void LocationBreadcrumb_SelectedPathChanged(object sender, StringPropertyChangedRoutedEventArgs e)
        {
            CurrentFolder = e.NewValue;

            // These two breadcrumb roots are not real folders, so the list is emptied instead of
            // searched.
            if (CurrentFolder == "Computer" ||
                CurrentFolder == "Network")
            {
                _measurements.Clear();
            }
            else
            {
                RefreshMeasurementsList(CurrentFolder);
            }
        }

        private void RefreshMeasurementsList(string folder)
        {
            // The search runs on the UI thread, so the wait cursor is shown until the list has
            // been refilled.
            Mouse.OverrideCursor = Cursors.Wait;

            SearchResults searchResults = StaticMeasurementSearcher.SearchMeasurements(folder, this.Dispatcher);

            _measurements.Clear();
            for (int i_item = 0; i_item < searchResults.Items.Count; i_item++)
            {
                _measurements.Add(searchResults.Items[i_item]);
            }

            Mouse.OverrideCursor = null;
        }

        private void MeasurementsListViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The padding header fills the space to the right of the last column and has no column
            // to sort.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction = ListSortDirection.Ascending;
                // A new header always starts ascending; clicking the same header again flips the
                // last direction, so two clicks on Name give ascending, then descending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastSortDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                // The header's Tag holds the property path used as the sort key.
                string sortBy = headerClicked.Tag as string;
                this.Sort(sortBy, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Only the current sort column keeps an arrow; the previous header returns to its
                // default template.
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                _lastHeaderClicked = headerClicked;
                _lastSortDirection = direction;
            }
        }

        private void Sort(string sortBy, System.ComponentModel.ListSortDirection direction)
        {
            // Clearing removes the initial mode and name order as well, so after a header click
            // only that one key sorts the items, while the grouping by mode stays.
            _measurementsCollectionViewSource.SortDescriptions.Clear();
            _measurementsCollectionViewSource.SortDescriptions.Add(new SortDescription(sortBy, direction));
        }

        private void MeasurementsListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Opens, creating if needed, HKCU\Software\Valdevel\NorReports and reads CurrentFolder; it
        /// is null when never saved.
        /// </summary>
        private void LoadSettings()
        {
            // Software is opened writable because CreateSubKey below needs write access on its
            // parent key.
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey valdevel = software.CreateSubKey("Valdevel"))
            using (RegistryKey key = valdevel.CreateSubKey("NorReports"))
            {
                this.CurrentFolder = key.GetValue("CurrentFolder") as string;
            }
        }

        private void SaveSettings()
        {
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey valdevel = software.CreateSubKey("Valdevel"))
            using (RegistryKey key = valdevel.CreateSubKey("NorReports"))
            {
                // An empty or null folder is not written, so the value saved by an earlier run is
                // kept.
                if (string.IsNullOrEmpty(this.CurrentFolder) == false)
                {
                    key.SetValue("CurrentFolder", this.CurrentFolder);
                }
            }
        }



    }
}
