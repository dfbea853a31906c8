using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.IO;
using ExcelFacade;
using Valdevel.Tools;
using Valdevel.Windows.Infrastructure;

namespace Valdevel.NorReports
{
    public class ReportGeneratorProgressingEventArgs : EventArgs
    {
        /// <summary>
        /// -1 before the first item.
        /// </summary>
        public int CurrentItemIndex { get; set; }
        public int ItemCount { get; set; }
    }

    public class ReportGeneratorFinishedEventArgs : EventArgs
    {
        public List<string> Reports { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();
        public bool Cancelled { get; set; }
    }

    /// <summary>
    /// Writes the reports of one run on a BackgroundWorker, so that a window gets Progressing and
    /// Finished on its own thread. The items are the measurement files, or else the values read
    /// from the database through ODBC. Each report is a copy of the template whose first worksheet
    /// holds the measurement: name, mode, then one row per value under the headers Time,
    /// Parameter and Value.
    /// </summary>
    public class ReportGenerator
    {
        readonly Log m_Log;
        BackgroundWorker m_Worker;

        public event EventHandler<ReportGeneratorProgressingEventArgs> Progressing;
        public event EventHandler<ReportGeneratorFinishedEventArgs> Finished;

        public ReportGenerator(Log log)
        {
            m_Log = log;
        }

        /// <summary>
        /// Starts the run and returns at once.
        /// </summary>
        public void GenerateExcelReport(NorReportsCommandArgs args)
        {
            m_Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            m_Worker.DoWork += (sender, e) => e.Result = Generate((BackgroundWorker)sender, args);
            m_Worker.ProgressChanged += (sender, e) => Progressing?.Invoke(this, (ReportGeneratorProgressingEventArgs)e.UserState);
            m_Worker.RunWorkerCompleted += (sender, e) => Finished?.Invoke(this, (ReportGeneratorFinishedEventArgs)e.Result);
            m_Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Stops the run before its next item.
        /// </summary>
        public void Cancel()
        {
            m_Worker?.CancelAsync();
        }

        ReportGeneratorFinishedEventArgs Generate(BackgroundWorker worker, NorReportsCommandArgs args)
        {
            ReportGeneratorFinishedEventArgs result = new ReportGeneratorFinishedEventArgs();
            // Without files, a DSN makes one item: the values read from the database.
            bool database = args.FileNames.Length == 0 && string.IsNullOrEmpty(args.DatabaseReportGeneratorArgs.DSN) == false;
            int itemCount = database ? 1 : args.FileNames.Length;
            worker.ReportProgress(0, new ReportGeneratorProgressingEventArgs { CurrentItemIndex = -1, ItemCount = itemCount });
            // With StandardAllInOne every measurement goes into one report, else each into its own.
            Workbook workbook = null;
            Worksheet sheet = null;
            string path = null;
            int row = 1;
            for (int i = 0; i < itemCount; i++)
            {
                if (worker.CancellationPending)
                {
                    result.Cancelled = true;
                    break;
                }
                worker.ReportProgress(0, new ReportGeneratorProgressingEventArgs { CurrentItemIndex = i, ItemCount = itemCount });
                try
                {
                    Measurement measurement = database ? ReadDatabase(args.DatabaseReportGeneratorArgs) : Measurement.Load(args.FileNames[i]);
                    if (workbook == null || args.StandardAllInOne == false)
                    {
                        path = GetReportPath(args, database ? measurement.Name : Path.GetFileNameWithoutExtension(args.FileNames[args.StandardAllInOne ? 0 : i]));
                        workbook = new Application().Workbooks.Add(args.ReportTemplate);
                        sheet = workbook.Worksheets[1];
                        row = 1;
                    }
                    // The next block starts two rows below the end of this one.
                    row = WriteMeasurement(sheet, measurement, row) + 2;
                    if (args.StandardAllInOne == false)
                    {
                        Save(workbook, path, result);
                    }
                }
                catch (Exception ex)
                {
                    AddError(result, database ? args.DatabaseReportGeneratorArgs.DSN : args.FileNames[i], ex);
                }
            }
            if (args.StandardAllInOne && workbook != null)
            {
                try
                {
                    Save(workbook, path, result);
                }
                catch (Exception ex)
                {
                    AddError(result, path, ex);
                }
            }
            return result;
        }

        void AddError(ReportGeneratorFinishedEventArgs result, string item, Exception ex)
        {
            string error = item + ": " + ex.Message;
            result.Errors.Add(error);
            m_Log.Append("Error: " + error);
        }

        /// <summary>
        /// The values of one instrument's measurement, ordered by time, within the date-time
        /// window and the repetitive date and time-of-day ranges; each bound only when given.
        /// </summary>
        static Measurement ReadDatabase(DatabaseReportGeneratorArgs db)
        {
            Measurement measurement = new Measurement { Name = db.MeasurementName };
            using (OdbcConnection connection = new OdbcConnection("DSN=" + db.DSN + ";UID=" + db.User + ";PWD=" + db.Password))
            using (OdbcCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT measured_at, parameter, value FROM measurement_values WHERE instrument_name = ? AND measurement_name = ?";
                command.Parameters.AddWithValue("instrument", db.InstrumentName);
                command.Parameters.AddWithValue("measurement", db.MeasurementName);
                if (db.FromDateTime != default(DateTime))
                {
                    command.CommandText += " AND measured_at >= ?";
                    command.Parameters.AddWithValue("from", db.FromDateTime);
                }
                if (db.ToDateTime != default(DateTime))
                {
                    command.CommandText += " AND measured_at <= ?";
                    command.Parameters.AddWithValue("to", db.ToDateTime);
                }
                command.CommandText += " ORDER BY measured_at";
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MeasurementValue value = new MeasurementValue { Time = reader.GetDateTime(0), Parameter = reader.GetString(1), Value = reader.GetDouble(2) };
                        if ((db.FromDateRepetitive == default(DateTime) || value.Time.Date >= db.FromDateRepetitive.Date) &&
                            (db.ToDateRepetitive == default(DateTime) || value.Time.Date <= db.ToDateRepetitive.Date) &&
                            (db.FromTimeRepetitive == default(DateTime) || value.Time.TimeOfDay >= db.FromTimeRepetitive.TimeOfDay) &&
                            (db.ToTimeRepetitive == default(DateTime) || value.Time.TimeOfDay <= db.ToTimeRepetitive.TimeOfDay))
                        {
                            measurement.Values.Add(value);
                        }
                    }
                }
            }
            return measurement;
        }

        /// <summary>
        /// The destination folder, created when missing, with the report's name, an optional
        /// timestamp and the extension that fits the template. Throws for a template that is no
        /// .xltx or .xltm and for an existing report that may not be overwritten.
        /// </summary>
        static string GetReportPath(NorReportsCommandArgs args, string defaultName)
        {
            string templateExtension = Path.GetExtension(args.ReportTemplate);
            if (File.Exists(args.ReportTemplate) == false || (templateExtension != ".xltx" && templateExtension != ".xltm"))
            {
                throw new InvalidOperationException("No report template (.xltx or .xltm): " + args.ReportTemplate);
            }
            Extension.CreateDirectory(args.ReportDestinationFolder);
            string name = string.IsNullOrEmpty(args.ReportFileName) ? defaultName : args.ReportFileName;
            if (args.TimestampReportFileName)
            {
                name += DateTime.Now.ToString("_yyyyMMdd_HHmmss");
            }
            string path = Path.Combine(args.ReportDestinationFolder, name + (templateExtension == ".xltm" ? ".xlsm" : ".xlsx"));
            if (File.Exists(path) && args.OverwriteExistingReport == false)
            {
                throw new IOException("The report exists already: " + path);
            }
            return path;
        }

        /// <summary>
        /// Writes one measurement from the given row on and returns the last row written.
        /// </summary>
        static int WriteMeasurement(Worksheet sheet, Measurement measurement, int row)
        {
            sheet.Range[row, 1].Value = "Measurement";
            sheet.Range[row, 2].Value = measurement.Name ?? "";
            sheet.Range[row + 1, 1].Value = "Mode";
            sheet.Range[row + 1, 2].Value = measurement.ModeName ?? "";
            sheet.Range[row + 3, 1].Value = "Time";
            sheet.Range[row + 3, 2].Value = "Parameter";
            sheet.Range[row + 3, 3].Value = "Value";
            row += 3;
            foreach (MeasurementValue value in measurement.Values)
            {
                row++;
                sheet.Range[row, 1].Value = value.Time.ToOADate();
                sheet.Range[row, 1].NumberFormat = "yyyy-mm-dd hh:mm:ss";
                sheet.Range[row, 2].Value = value.Parameter ?? "";
                sheet.Range[row, 3].Value = value.Value;
            }
            return row;
        }

        void Save(Workbook workbook, string path, ReportGeneratorFinishedEventArgs result)
        {
            XlFileFormat format = path.EndsWith(".xlsm") ? XlFileFormat.xlOpenXMLWorkbookMacroEnabled : XlFileFormat.xlOpenXMLWorkbook;
            workbook.SaveAs(path, format, null, null, null, null, XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
            result.Reports.Add(path);
            m_Log.Append("Report: " + path);
        }
    }
}
