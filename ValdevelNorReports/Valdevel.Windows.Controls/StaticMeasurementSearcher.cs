using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;

namespace Valdevel.Windows.Infrastructure
{
    public class SearchResultItem
    {
        public Measurement Measurement { get; set; }

        /// <summary>
        /// The full path of the measurement file.
        /// </summary>
        public string FileName { get; set; }
    }

    public class SearchResults
    {
        public List<SearchResultItem> Items { get; } = new List<SearchResultItem>();
    }

    public static class StaticMeasurementSearcher
    {
        /// <summary>
        /// The measurements of the .xml files directly in the folder; other files are skipped.
        /// </summary>
        public static SearchResults SearchMeasurements(string folder, Dispatcher dispatcher)
        {
            SearchResults searchResults = new SearchResults();
            foreach (string fileName in Directory.GetFiles(folder, "*.xml"))
            {
                try
                {
                    searchResults.Items.Add(new SearchResultItem { Measurement = Measurement.Load(fileName), FileName = fileName });
                }
                catch (Exception)
                {
                    // Not a measurement.
                }
                // The window searches on its UI thread, so pending work is let through between
                // files.
                dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }
            return searchResults;
        }
    }
}
