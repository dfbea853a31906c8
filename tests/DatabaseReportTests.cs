/*
 * Runs the NorReports report generator on rows inserted through ODBC into a measurement table,
 * then reads the saved workbook back. Insert writes rows for this test's own instrument, Args
 * points the generator at the same DSN, instrument and measurement, and ReportGeneratorTests.Run
 * blocks until the generator raises Finished.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Valdevel.NorReports;
using Xunit;

namespace Tests
{
    /// <summary>
    /// NorReports' report from the database, through the DSN that tests/run.sh registers.
    /// </summary>
    public class DatabaseReportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder for its
        /// template and reports.
        /// </summary>
        readonly string m_Folder = Files.NewFolder();
        // Each test reads its own instrument, so tests and repeated runs share the table.
        readonly string m_Instrument = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The i-th time gets the value i + 0.5, so the first time passed carries 0.5 and the
        /// second 1.5, which lets the assertions tell rows apart by value.
        /// </summary>
        void Insert(params DateTime[] times)
        {
            using (OdbcConnection connection = new OdbcConnection("DSN=NorReportsTest;UID=norreports;PWD=norreports"))
            {
                connection.Open();
                for (int i = 0; i < times.Length; i++)
                {
                    // ODBC binds ? placeholders by position, so the parameters must be added in
                    // the table's column order; their names take no part in the binding.
                    OdbcCommand command = new OdbcCommand("INSERT INTO measurement_values VALUES (?, ?, ?, ?, ?)", connection);
                    command.Parameters.AddWithValue("instrument", m_Instrument);
                    command.Parameters.AddWithValue("measurement", "Night");
                    command.Parameters.AddWithValue("time", times[i]);
                    command.Parameters.AddWithValue("parameter", "LAeq");
                    command.Parameters.AddWithValue("value", i + 0.5);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Each call writes template.xltx anew into the test folder. The timestamp is off so the
        /// report name is just the measurement name.
        /// </summary>
        NorReportsCommandArgs Args()
        {
            NorReportsCommandArgs args = new NorReportsCommandArgs
            {
                ReportTemplate = Files.Make(Path.Combine(m_Folder, "template.xltx")),
                ReportDestinationFolder = m_Folder,
                TimestampReportFileName = false
            };
            args.DatabaseReportGeneratorArgs.DSN = "NorReportsTest";
            args.DatabaseReportGeneratorArgs.User = "norreports";
            args.DatabaseReportGeneratorArgs.Password = "norreports";
            args.DatabaseReportGeneratorArgs.InstrumentName = m_Instrument;
            args.DatabaseReportGeneratorArgs.MeasurementName = "Night";
            return args;
        }

        /// <summary>
        /// The values below the headers of the one report of the run, in row order.
        /// </summary>
        static double[] ReportValues(NorReportsCommandArgs args)
        {
            ReportGeneratorFinishedEventArgs result = ReportGeneratorTests.Run(args);
            Assert.Empty(result.Errors);
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(result.Reports.Single(), false))
            {
                // Rows 1 to 4 hold the header block, so data starts at row 5; the third cell,
                // column C, holds the value.
                return Files.FindSheet(doc, "Sheet1").Descendants<Row>().Where(r => r.RowIndex > 4)
                    .Select(r => double.Parse(r.Elements<Cell>().ElementAt(2).CellValue.Text, CultureInfo.InvariantCulture)).ToArray();
            }
        }

        [Fact]
        public void Database_ValuesOfTheInstrumentGoIntoTheReportOrderedByTime()
        {
            // The 09:00 row goes in first with 0.5 and the 08:00 row second with 1.5, so C5 = 1.5
            // and C6 = 0.5 show the rows are sorted by time, not by insertion order.
            Insert(new DateTime(2026, 5, 4, 9, 0, 0), new DateTime(2026, 5, 4, 8, 0, 0));
            NorReportsCommandArgs args = Args();
            ReportGeneratorFinishedEventArgs result = ReportGeneratorTests.Run(args);

            Assert.Equal(Path.Combine(m_Folder, "Night.xlsx"), result.Reports.Single());
            ExcelFacade.Range range = Files.Reopen(result.Reports[0]).Worksheets[1].Range;
            Assert.Equal("Night", range["B1"].Value);
            Assert.Equal(new DateTime(2026, 5, 4, 8, 0, 0).ToOADate(), range["A5"].Value);
            Assert.Equal(1.5, range["C5"].Value);
            Assert.Equal(0.5, range["C6"].Value);
        }

        [Fact]
        public void Filters_LeaveOutValuesJustOutsideEachBound()
        {
            // Values run 0.5 to 9.5 in this order: each bound has one row exactly on it and one a
            // second outside it, plus whole days before and after the repetitive day range.
            Insert(new DateTime(2026, 6, 1, 7, 59, 59), new DateTime(2026, 6, 1, 8, 0, 0), new DateTime(2026, 6, 1, 18, 0, 0), new DateTime(2026, 6, 1, 18, 0, 1),
                new DateTime(2026, 5, 3, 12, 0, 0), new DateTime(2026, 5, 4, 7, 59, 59), new DateTime(2026, 5, 4, 8, 0, 0),
                new DateTime(2026, 5, 5, 20, 0, 0), new DateTime(2026, 5, 5, 20, 0, 1), new DateTime(2026, 5, 6, 12, 0, 0));

            NorReportsCommandArgs window = Args();
            // 08:00 and 18:00 are kept while 07:59:59 and 18:00:01 are dropped, so both ends are
            // inclusive and give 1.5 and 2.5.
            window.DatabaseReportGeneratorArgs.FromDateTime = new DateTime(2026, 6, 1, 8, 0, 0);
            window.DatabaseReportGeneratorArgs.ToDateTime = new DateTime(2026, 6, 1, 18, 0, 0);
            Assert.Equal(new[] { 1.5, 2.5 }, ReportValues(window));

            NorReportsCommandArgs repetitive = Args();
            // This run writes Night.xlsx into the same folder again, which the generator refuses
            // unless overwriting is allowed.
            repetitive.OverwriteExistingReport = true;
            repetitive.DatabaseReportGeneratorArgs.FromDateRepetitive = new DateTime(2026, 5, 4);
            repetitive.DatabaseReportGeneratorArgs.ToDateRepetitive = new DateTime(2026, 5, 5);
            // Only the time of day of these bounds matters here. It keeps 08:00 on the first
            // repetitive day (6.5) and 20:00 on the last (7.5), and it drops the rows a second
            // outside these times as well as the days before and after.
            repetitive.DatabaseReportGeneratorArgs.FromTimeRepetitive = new DateTime(2000, 1, 1, 8, 0, 0);
            repetitive.DatabaseReportGeneratorArgs.ToTimeRepetitive = new DateTime(2000, 1, 1, 20, 0, 0);
            Assert.Equal(new[] { 6.5, 7.5 }, ReportValues(repetitive));
        }

        [Fact]
        public void WrongDsn_IsAnErrorAndWritesNoReport()
        {
            NorReportsCommandArgs args = Args();
            args.DatabaseReportGeneratorArgs.DSN = "NoSuchDsn";
            ReportGeneratorFinishedEventArgs result = ReportGeneratorTests.Run(args);

            // A connection failure gives one error prefixed with the DSN name, and no .xlsx file
            // is written.
            Assert.Empty(result.Reports);
            Assert.StartsWith("NoSuchDsn: ", result.Errors.Single());
            Assert.Empty(Directory.GetFiles(m_Folder, "*.xlsx"));
        }
    }
}
