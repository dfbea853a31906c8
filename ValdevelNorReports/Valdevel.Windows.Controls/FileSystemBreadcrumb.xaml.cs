using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows;

namespace Valdevel.Windows.Controls
{
    /// <summary>
    /// Shows SelectedPath as a row of buttons, one per folder level from the root "Computer"; the
    /// arrow beside a level drops down its subfolders (the drives, under "Computer"). Clicking a
    /// level, or choosing a subfolder, selects it.
    /// </summary>
    public partial class FileSystemBreadcrumb : UserControl
    {
        public const string ComputerName = "Computer";

        string m_SelectedPath = ComputerName;

        public event EventHandler<StringPropertyChangedRoutedEventArgs> SelectedPathChanged;

        /// <summary>
        /// Taken instead of a SelectedPath whose folder does not exist.
        /// </summary>
        public string BackupPath { get; set; }

        /// <summary>
        /// A folder, or "Computer" for null or empty; each set raises SelectedPathChanged.
        /// </summary>
        public string SelectedPath
        {
            get
            {
                return m_SelectedPath;
            }
            set
            {
                string newPath = string.IsNullOrEmpty(value) ? ComputerName : value;
                if (newPath != ComputerName && Directory.Exists(newPath) == false)
                {
                    newPath = string.IsNullOrEmpty(BackupPath) ? ComputerName : BackupPath;
                }
                string oldPath = m_SelectedPath;
                m_SelectedPath = newPath;
                BuildLevels();
                SelectedPathChanged?.Invoke(this, new StringPropertyChangedRoutedEventArgs(oldPath, newPath));
            }
        }

        public FileSystemBreadcrumb()
        {
            InitializeComponent();
            BuildLevels();
        }

        /// <summary>
        /// A popup neither moves nor closes with its window, so the window calls this.
        /// </summary>
        public void OnParentWindowLocationChanged()
        {
            DropDown.IsOpen = false;
        }

        public void OnParentWindowDeactivated()
        {
            DropDown.IsOpen = false;
        }

        void BuildLevels()
        {
            List<string> levels = new List<string>();
            for (DirectoryInfo folder = m_SelectedPath == ComputerName ? null : new DirectoryInfo(m_SelectedPath); folder != null; folder = folder.Parent)
            {
                levels.Insert(0, folder.FullName);
            }
            levels.Insert(0, ComputerName);

            LevelsPanel.Children.Clear();
            foreach (string level in levels)
            {
                Button levelButton = new Button { Content = level == ComputerName ? level : new DirectoryInfo(level).Name, Padding = new Thickness(4, 1, 4, 1) };
                levelButton.Click += (sender, e) => SelectedPath = level;
                Button arrowButton = new Button { Content = ">", Padding = new Thickness(3, 1, 3, 1) };
                arrowButton.Click += (sender, e) => OpenDropDown(arrowButton, level);
                LevelsPanel.Children.Add(levelButton);
                LevelsPanel.Children.Add(arrowButton);
            }
        }

        void OpenDropDown(Button arrowButton, string level)
        {
            IEnumerable<DirectoryInfo> subfolders;
            try
            {
                subfolders = level == ComputerName
                    ? DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.RootDirectory).ToList()
                    : new DirectoryInfo(level).GetDirectories().ToList();
            }
            catch (Exception)
            {
                // A folder that cannot be listed has nothing to choose.
                subfolders = new List<DirectoryInfo>();
            }
            SubfolderList.ItemsSource = subfolders;
            DropDown.PlacementTarget = arrowButton;
            DropDown.IsOpen = true;
        }

        private void SubfolderList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DirectoryInfo folder = SubfolderList.SelectedItem as DirectoryInfo;
            if (folder != null)
            {
                DropDown.IsOpen = false;
                SelectedPath = folder.FullName;
            }
        }
    }
}
