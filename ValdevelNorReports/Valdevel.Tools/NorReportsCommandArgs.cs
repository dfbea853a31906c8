namespace Valdevel.NorReports
{
    /// <summary>
    /// The options of one run, as App parses them from the command line.
    /// </summary>
    public class NorReportsCommandArgs
    {
        /// <summary>
        /// 0 shows nothing, 1 the wait dialog, 2 also a cancel button and the result list, 3 the
        /// interactive window. 2 unless the command line says otherwise.
        /// </summary>
        public int GuiLevel { get; set; } = 2;
        public string[] FileNames { get; set; } = new string[0];
        public DatabaseReportGeneratorArgs DatabaseReportGeneratorArgs { get; } = new DatabaseReportGeneratorArgs();
        public string ReportTemplate { get; set; }
        public string ReportDestinationFolder { get; set; }
        public string ReportFileName { get; set; }
        public bool OverwriteExistingReport { get; set; }
        public bool TimestampReportFileName { get; set; } = true;
        public bool StandardAllInOne { get; set; }
    }
}
