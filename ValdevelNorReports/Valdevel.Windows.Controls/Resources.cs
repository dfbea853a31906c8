namespace Valdevel.Windows.ResourceLibrary
{
    /// <summary>
    /// The texts that the NorReports window shows.
    /// </summary>
    public static class Resources
    {
        public const string Messages = "Messages:";
        public const string GeneratingReportFinished = "Generating the report finished.";
        public const string GeneratedReports = "Generated reports";
    }
}
