using System;

namespace Valdevel.NorReports
{
    /// <summary>
    /// Where and which values a database report reads; a DateTime left at default(DateTime) was
    /// not given. The repetitive times lie on 2000-01-01.
    /// </summary>
    public class DatabaseReportGeneratorArgs
    {
        public string DSN { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string InstrumentName { get; set; }
        public string MeasurementName { get; set; }
        public DateTime FromDateTime { get; set; }
        public DateTime ToDateTime { get; set; }
        public DateTime FromDateRepetitive { get; set; }
        public DateTime ToDateRepetitive { get; set; }
        public DateTime FromTimeRepetitive { get; set; }
        public DateTime ToTimeRepetitive { get; set; }
    }
}
