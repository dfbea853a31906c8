/*
 * Runs the NorReports ReportGenerator on small XML measurement files and checks the workbooks it
 * writes and the errors and flags in its Finished event. MeasurementFile writes the input, Args
 * sets up a fresh template and a reports subfolder, and Run starts the generator and blocks until
 * Finished. Run is also used by the database tests, and the last test drives Log's size-based
 * backup on its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valdevel.NorReports;
using Valdevel.Tools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// NorReports' report generator on measurement files, and its log.
    /// </summary>
    public class ReportGeneratorTests
    {
        readonly string m_Folder = Files.NewFolder();

        /// <summary>
        /// Each value gets the time 08:0i, where i is its position, so the second value is at
        /// 08:01. Values are written with the invariant culture so decimals use a point.
        /// </summary>
        string MeasurementFile(string name, string mode, params double[] values)
        {
            string path = Path.Combine(m_Folder, name + ".xml");
            File.WriteAllText(path, "<Measurement Name=\"" + name + "\" ModeName=\"" + mode + "\">" + string.Concat(values.Select((v, i) =>
                "<Value Time=\"2026-05-04T08:0" + i + ":00\" Parameter=\"LAeq\">" + v.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</Value>")) + "</Measurement>");
            return path;
        }

        NorReportsCommandArgs Args(params string[] fileNames)
        {
            // With the timestamp off, report names equal measurement names.
            return new NorReportsCommandArgs
            {
                FileNames = fileNames,
                ReportTemplate = Files.Make(Path.Combine(m_Folder, "template.xltx")),
                ReportDestinationFolder = Path.Combine(m_Folder, "reports"),
                TimestampReportFileName = false
            };
        }

        internal static ReportGeneratorFinishedEventArgs Run(NorReportsCommandArgs args, bool cancel = false)
        {
            // The log writes into its own temporary folder so logs from different runs don't mix.
            ReportGenerator generator = new ReportGenerator(new Log("tests") { LogPath = Files.NewFolder() });
            TaskCompletionSource<ReportGeneratorFinishedEventArgs> finished = new TaskCompletionSource<ReportGeneratorFinishedEventArgs>();
            // Finished is how the result comes back to the test; SetResult would throw if the
            // event were raised twice.
            generator.Finished += (sender, e) => finished.SetResult(e);
            generator.GenerateExcelReport(args);
            if (cancel)
            {
                // Cancel comes right after the start, while items are still pending.
                generator.Cancel();
            }
            // Waits at most 60 seconds, so a run that never raises Finished fails the test rather
            // than hanging it.
            Assert.True(finished.Task.Wait(TimeSpan.FromSeconds(60)), "Finished was not raised");
            return finished.Task.Result;
        }

        [Fact]
        public void Files_OneReportPerMeasurementWithItsLayout()
        {
            ReportGeneratorFinishedEventArgs result = Run(Args(MeasurementFile("Site A", "Level", 55.2, 61), MeasurementFile("Site B", "Spectrum", 40)));

            Assert.Empty(result.Errors);
            Assert.False(result.Cancelled);
            Assert.Equal(new[] { "Site A.xlsx", "Site B.xlsx" }, result.Reports.Select(Path.GetFileName));
            ExcelFacade.Range range = Files.Reopen(result.Reports[0]).Worksheets[1].Range;
            // The name and mode are in rows 1 and 2, headers in row 4 and values from row 5, so
            // 61, the second value, is in row 6.
            Assert.Equal(new object[] { "Measurement", "Site A", "Mode", "Level", "Time", "Parameter", "Value" },
                new[] { "A1", "B1", "A2", "B2", "A4", "B4", "C4" }.Select(r => range[r].Value));
            Assert.Equal(new DateTime(2026, 5, 4, 8, 1, 0).ToOADate(), range["A6"].Value);
            Assert.Equal("yyyy-mm-dd hh:mm:ss", range["A6"].NumberFormat);
            Assert.Equal("LAeq", range["B6"].Value);
            Assert.Equal(61.0, range["C6"].Value);
            Assert.Equal("Spectrum", Files.Reopen(result.Reports[1]).Worksheets[1].Range["B2"].Value);
        }

        [Fact]
        public void AllInOne_BlocksFollowEachOtherInOneReportNamedAfterTheFirstFile()
        {
            NorReportsCommandArgs args = Args(MeasurementFile("First", "Level", 1, 2), MeasurementFile("Second", "Level", 3));
            args.StandardAllInOne = true;
            ReportGeneratorFinishedEventArgs result = Run(args);

            Assert.Equal("First.xlsx", Path.GetFileName(result.Reports.Single()));
            ExcelFacade.Range range = Files.Reopen(result.Reports[0]).Worksheets[1].Range;
            // The first block takes rows 1 to 6 and the second starts at row 8. Its name is
            // therefore in B8 and its first value in C12, seven rows below C5.
            Assert.Equal(2.0, range["C6"].Value);
            Assert.Equal("Second", range["B8"].Value);
            Assert.Equal(3.0, range["C12"].Value);
        }

        [Fact]
        public void ReportName_FileNameOptionTimestampAndMacroTemplate()
        {
            NorReportsCommandArgs args = Args(MeasurementFile("Site", "Level", 1));
            args.ReportFileName = "Named";
            args.TimestampReportFileName = true;
            args.ReportTemplate = Files.Make(Path.Combine(m_Folder, "macro.xltm"));
            string report = Run(args).Reports.Single();

            // ReportFileName replaces the measurement name, the timestamp adds _yyyyMMdd_HHmmss,
            // and a .xltm template gives an .xlsm report.
            Assert.Matches(new Regex(@"^Named_\d{8}_\d{6}\.xlsm$"), Path.GetFileName(report));
            Assert.Equal(Path.Combine(m_Folder, "reports"), Path.GetDirectoryName(report));
        }

        [Fact]
        public void ExistingReport_IsRefusedUnlessOverwriteIsSet()
        {
            NorReportsCommandArgs args = Args(MeasurementFile("Site", "Level", 1));
            string report = Run(args).Reports.Single();
            // Replacing the report with plain text lets the next check show the refused run left
            // the file untouched.
            File.WriteAllText(report, "older");

            ReportGeneratorFinishedEventArgs refused = Run(args);
            Assert.Empty(refused.Reports);
            Assert.Contains(report, refused.Errors.Single());
            Assert.Equal("older", File.ReadAllText(report));

            args.OverwriteExistingReport = true;
            Assert.Equal(report, Run(args).Reports.Single());
            Assert.Equal("Site", Files.Reopen(report).Worksheets[1].Range["B1"].Value);
        }

        [Fact]
        public void ErrorItems_AreReportedAndTheRunGoesOn()
        {
            string noMeasurement = Path.Combine(m_Folder, "other.xml");
            File.WriteAllText(noMeasurement, "<Other/>");
            string missing = Path.Combine(m_Folder, "missing.xml");
            // The missing file and the file without a Measurement element each give one error,
            // starting with its path and in input order. The good file still makes its report.
            ReportGeneratorFinishedEventArgs result = Run(Args(missing, noMeasurement, MeasurementFile("Good", "Level", 1)));

            Assert.Equal("Good.xlsx", Path.GetFileName(result.Reports.Single()));
            Assert.Equal(2, result.Errors.Count);
            Assert.StartsWith(missing, result.Errors[0]);
            Assert.StartsWith(noMeasurement, result.Errors[1]);

            NorReportsCommandArgs badTemplate = Args(MeasurementFile("Good", "Level", 1));
            // An .xlsx report is not a template, so the run fails with an error mentioning the
            // template.
            badTemplate.ReportTemplate = result.Reports[0];
            Assert.Contains("template", Run(badTemplate).Errors.Single());
        }

        [Fact]
        public void Cancel_StopsTheRunBeforeTheNextItem()
        {
            string[] files = Enumerable.Range(0, 10).Select(i => MeasurementFile("Site" + i, "Level", i)).ToArray();
            ReportGeneratorFinishedEventArgs result = Run(Args(files), cancel: true);

            Assert.True(result.Cancelled);
            // The test checks only that the run was cancelled and stopped short of ten reports,
            // since how many finish depends on timing.
            Assert.True(result.Reports.Count < files.Length);
        }

        [Fact]
        public void Log_BackupAtLogsizeReplacesTheOlderBackup()
        {
            Log log = new Log("backup") { LogPath = Path.Combine(m_Folder, "logs"), Logsize = 60 };
            // The first line passes 60 bytes, so the first BackupLog moves it out. With only
            // second written, the log stays under the size and remains as backup.log.
            log.Append("first line, long enough to pass the size of sixty bytes");
            log.BackupLog();
            log.Append("second");
            log.BackupLog();
            Assert.True(File.Exists(Path.Combine(m_Folder, "logs", "backup.log")));

            // second plus third now exceed 60 bytes, so the log becomes backup.bak, replacing the
            // backup that held first.
            log.Append("third line, long enough to pass the size of sixty bytes");
            log.BackupLog();
            Assert.False(File.Exists(log.FileName));
            string backup = File.ReadAllText(Path.Combine(m_Folder, "logs", "backup.bak"));
            Assert.Contains("second", backup);
            Assert.DoesNotContain("first", backup);
        }
    }
}
