/*
 * Configures two logs at startup, fills a NorReportsCommandArgs object from command-line switches
 * and then shows the main window. With no arguments it skips parsing and uses interactive GUI
 * level 3. Otherwise each argument is parsed in order, so a later switch overwrites values set by
 * an earlier one. Date, date-only and time-only ranges are handed to three helper parsers that
 * write into CommandLineArgs.DatabaseReportGeneratorArgs. Any exception that escapes the parsing
 * loop is logged through Log.Error, and the application shuts down with exit code 9 before any
 * window is created.
 */
using Valdevel.Tools;
using System;
using System.Windows;
using System.IO;

namespace Valdevel.NorReports
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Settings gathered from the command line; a new instance is created on every startup
        /// before any switch is read.
        /// </summary>
        public NorReportsCommandArgs CommandLineArgs { get; set; }

        /// <summary>
        /// Application log named "NorReports"; it can only be set here in OnStartup.
        /// </summary>
        public Log NorReportsLog { get; private set; }

        /// <summary>
        /// Sets up logging first, so that everything after it, including the parsing loop and its
        /// catch block, can write to a log.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Error-log folder under the machine-wide application data folder, with subfolders
            // Valdevel\NorReports.
            String appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valdevel", "NorReports");
            Log.ErrorInstance.LogPath = appDataPath;
            // Size limit of 1024 * 1024 = 1,048,576 for each log, as passed to the Log class.
            Log.ErrorInstance.Logsize = 1024 * 1024;
            Log.ErrorInstance.ConsoleLog = false;
            Log.ErrorInstance.BackupLog(); 

            NorReportsLog = new Log("NorReports");
            NorReportsLog.Logsize = 1024 * 1024;
            NorReportsLog.ConsoleLog = false;
            NorReportsLog.BackupLog();

            NorReportsLog.Append("OnStartup");

            CommandLineArgs = new NorReportsCommandArgs();

            // With no arguments the GUI level is fixed at 3, no switch is parsed and no parse
            // error is possible.
            if (e.Args.Length == 0)
            {
                CommandLineArgs.GuiLevel = 3;
                MainWindow mainWindow = new MainWindow();
                mainWindow.Show();
                return;
            }

            try
            {
                foreach (String strArg in e.Args)
                {
                    // Only space characters are trimmed from file names; tabs and other whitespace
                    // are kept.
                    char[] cTrim = { ' ' };
                    int idxCharSep = strArg.IndexOf(':');
                    String strSwitch;
                    // The first character of the argument is always dropped as the switch prefix.
                    // With a colon the switch keeps it: "/dsn:X" has the colon at index 4, and
                    // Substring(1, 4) gives "dsn:". An empty argument makes Substring throw, which
                    // ends in the catch block below.
                    if (idxCharSep >= 0)
                        strSwitch = strArg.Substring(1, idxCharSep);
                    else
                        strSwitch = strArg.Substring(1, strArg.Length - 1);
                    // Only the switch name is lowercased, so "/DSN:X" matches, while values keep
                    // their case.
                    strSwitch = strSwitch.ToLower();
                    // Switch values are everything after the first colon, so in "/f:C:\a.txt" the
                    // drive colon stays part of the value. Arguments that match no branch are
                    // ignored without any log entry.
                    if (strSwitch == "f:")
                    {
                        String strFileNames = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        // Several files are separated by '|', e.g. "a.csv| b.csv" gives two names,
                        // and the space before b.csv is trimmed below.
                        CommandLineArgs.FileNames = strFileNames.Split('|');
                        for (int idxFn = 0; idxFn < CommandLineArgs.FileNames.Length; idxFn++)
                        {
                            CommandLineArgs.FileNames[idxFn] = CommandLineArgs.FileNames[idxFn].TrimStart(cTrim);
                            CommandLineArgs.FileNames[idxFn] = CommandLineArgs.FileNames[idxFn].TrimEnd(cTrim);
                        }
                        String strlogf = String.Format("Command line parameter f: {0}", strFileNames);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "u:")
                    {
                        String strUser = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        CommandLineArgs.DatabaseReportGeneratorArgs.User = strUser;
                    }
                    else if (strSwitch == "p:")
                    {
                        String strPassword = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        CommandLineArgs.DatabaseReportGeneratorArgs.Password = strPassword;
                    }
                    else if (strSwitch == "dsn:")
                    {
                        CommandLineArgs.DatabaseReportGeneratorArgs.DSN = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter dsn: {0}", CommandLineArgs.DatabaseReportGeneratorArgs.DSN);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "dbin:")
                    {
                        CommandLineArgs.DatabaseReportGeneratorArgs.InstrumentName = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter dbin: {0}", CommandLineArgs.DatabaseReportGeneratorArgs.InstrumentName);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "dbmn:")
                    {
                        CommandLineArgs.DatabaseReportGeneratorArgs.MeasurementName = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter dbmn: {0}", CommandLineArgs.DatabaseReportGeneratorArgs.MeasurementName);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "dt:")
                    {
                        String strDateTimeFromTo = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        // The range has the form from|to, each part as yyMMddHHmmss; see
                        // ParseDateTimeFromTo.
                        ParseDateTimeFromTo(strDateTimeFromTo);
                        String strlogf = String.Format("Command line parameter dt: {0}", strDateTimeFromTo);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "d:")
                    {
                        String strDateFromTo = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        ParseDateFromTo(strDateFromTo);
                        String strlogf = String.Format("Command line parameter d: {0}", strDateFromTo);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "t:")
                    {
                        String strTimeFromTo = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        ParseTimeFromTo(strTimeFromTo);
                        String strlogf = String.Format("Command line parameter t: {0}", strTimeFromTo);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "xt:")
                    {
                        CommandLineArgs.ReportTemplate = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter xt: {0}", CommandLineArgs.ReportTemplate);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "rdp:")
                    {
                        CommandLineArgs.ReportDestinationFolder = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter rdp: {0}", CommandLineArgs.ReportDestinationFolder);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "rfn:")
                    {
                        CommandLineArgs.ReportFileName = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter rfn: {0}", CommandLineArgs.ReportFileName);
                        NorReportsLog.Append(strlogf);
                    }
                    else if (strSwitch == "overwrite")
                    {
                        // Flag switches take no value and are matched without a colon.
                        CommandLineArgs.OverwriteExistingReport = true;
                    }
                    else if (strSwitch == "nots")
                    {
                        CommandLineArgs.TimestampReportFileName = false;
                    }
                    else if (strSwitch == "gui:")
                    {
                        String strGuiLevel = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter gui: {0}", strGuiLevel);
                        NorReportsLog.Append(strlogf);
                        int iGuiLevel;
                        // A gui: value that is not an integer falls back to level 2, not to the
                        // no-argument default of 3.
                        if (int.TryParse(strGuiLevel, out iGuiLevel))
                            CommandLineArgs.GuiLevel = iGuiLevel;
                        else
                            CommandLineArgs.GuiLevel = 2;
                    }
                    else if (strSwitch == "silent")
                    {
                        // Same as gui:0; whichever of silent and gui: comes last wins.
                        CommandLineArgs.GuiLevel = 0;
                    }
                    else if (strSwitch == "standard:")
                    {
                        String strStandard = strArg.Substring(idxCharSep + 1, strArg.Length - idxCharSep - 1);
                        String strlogf = String.Format("Command line parameter standard: {0}", strStandard);
                        NorReportsLog.Append(strlogf);
                        int iStd;
                        // Any nonzero integer turns the option on; zero or text that is not a
                        // number turns it off.
                        if (int.TryParse(strStandard, out iStd))
                            CommandLineArgs.StandardAllInOne = iStd != 0 ? true : false;
                        else
                            CommandLineArgs.StandardAllInOne = false;
                    }
                    else if (strSwitch == "excel")
                    {
                        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("C:\\Users\\jdoe.EXAMPLE\\Documents\\Excel Templates\\Template2.xltm");
                        startInfo.Arguments = "/e /p \"c:\\temp\"";
                        startInfo.UseShellExecute = true;
                        startInfo.WorkingDirectory = "c:\\temp";
                    }
                }

                // Once parsing succeeds the main window is shown whatever the GUI level; it reads
                // the parsed values from CommandLineArgs.
                MainWindow mainWindow = new MainWindow();
                mainWindow.Show();
                return;
            }
            catch (Exception ex)
            {
                // The message goes to the shared error log set up at the start of OnStartup; exit
                // code 9 tells the caller that startup failed.
                Log.Error("NorReports - OnStartup: Exception: " + ex.Message);
                this.Shutdown(9);
                return;
            }

        }

        /// <summary>
        /// Reads "from|to" with each part being 12 digits yyMMddHHmmss. Anything other than exactly
        /// two parts leaves both values unchanged. A part of the wrong length is skipped, so its
        /// side keeps its earlier value.
        /// </summary>
        private void ParseDateTimeFromTo(String dateTimeFromTo)
        {
            String[] strDateTimeFromTo = dateTimeFromTo.Split('|');
            if (strDateTimeFromTo == null || strDateTimeFromTo.Length != 2)
                return;
            for (int idxFromTo = 0; idxFromTo < strDateTimeFromTo.Length; idxFromTo++)
            {
                String strDateTime = strDateTimeFromTo[idxFromTo];
                if (strDateTime.Length == 12)
                {
                    int iYear, iMon, iDay, iHour, iMin, iSec;
                    int iMilli = 0;
                    // Failed TryParse calls leave 0, which usually makes the DateTime constructor
                    // throw below (month 0 or day 0).
                    int.TryParse(strDateTime.Substring(0, 2), out iYear);
                    // Two-digit years always land in 2000–2099, so "99" becomes 2099, never 1999.
                    iYear += 2000;
                    int.TryParse(strDateTime.Substring(2, 2), out iMon);
                    int.TryParse(strDateTime.Substring(4, 2), out iDay);
                    int.TryParse(strDateTime.Substring(6, 2), out iHour);
                    int.TryParse(strDateTime.Substring(8, 2), out iMin);
                    int.TryParse(strDateTime.Substring(10, 2), out iSec);
                    try
                    {
                        if (idxFromTo == 0)
                            CommandLineArgs.DatabaseReportGeneratorArgs.FromDateTime = new DateTime(iYear, iMon, iDay, iHour, iMin, iSec, iMilli);
                        else
                            CommandLineArgs.DatabaseReportGeneratorArgs.ToDateTime = new DateTime(iYear, iMon, iDay, iHour, iMin, iSec, iMilli);
                    }
                    catch (Exception)
                    {
                        CommandLineArgs.DatabaseReportGeneratorArgs.FromDateTime = new DateTime();
                        CommandLineArgs.DatabaseReportGeneratorArgs.ToDateTime = new DateTime();
                    }
                }
            }

        }

        /// <summary>
        /// Same rules as ParseDateTimeFromTo, for 6-digit yyMMdd parts written to the repetitive
        /// date range; milliseconds and time of day stay at zero.
        /// </summary>
        private void ParseDateFromTo(String dateFromTo)
        {
            String[] strDateFromTo = dateFromTo.Split('|');
            if (strDateFromTo == null || strDateFromTo.Length != 2)
                return;
            for (int idxFromTo = 0; idxFromTo < strDateFromTo.Length; idxFromTo++)
            {
                String strDate = strDateFromTo[idxFromTo];
                if (strDate.Length == 6)
                {
                    int iYear, iMon, iDay;
                    int.TryParse(strDate.Substring(0, 2), out iYear);
                    iYear += 2000;
                    int.TryParse(strDate.Substring(2, 2), out iMon);
                    int.TryParse(strDate.Substring(4, 2), out iDay);
                    try
                    {
                        if (idxFromTo == 0)
                            CommandLineArgs.DatabaseReportGeneratorArgs.FromDateRepetitive = new DateTime(iYear, iMon, iDay);
                        else
                            CommandLineArgs.DatabaseReportGeneratorArgs.ToDateRepetitive = new DateTime(iYear, iMon, iDay);
                    }
                    catch (Exception)
                    {
                        CommandLineArgs.DatabaseReportGeneratorArgs.FromDateRepetitive = new DateTime();
                        CommandLineArgs.DatabaseReportGeneratorArgs.ToDateRepetitive = new DateTime();
                    }
                }
            }
        }

        /// <summary>
        /// Reads "from|to" as two 6-digit HHmmss parts for the repetitive time window. Every value
        /// shares the calendar day 2000-01-01, so only the time of day differs between From and To.
        /// </summary>
        private void ParseTimeFromTo(String timeFromTo)
        {
            String[] strTimeFromTo = timeFromTo.Split('|');
            if (strTimeFromTo == null || strTimeFromTo.Length != 2)
                return;
            for (int idxFromTo = 0; idxFromTo < strTimeFromTo.Length; idxFromTo++)
            {
                String strTime = strTimeFromTo[idxFromTo];
                if (strTime.Length == 6)
                {
                    int iHour, iMin, iSec;
                    int iMilli = 0;
                    int.TryParse(strTime.Substring(0, 2), out iHour);
                    int.TryParse(strTime.Substring(2, 2), out iMin);
                    int.TryParse(strTime.Substring(4, 2), out iSec);
                    // "2400" as hour and minute becomes 23:59:59.999, the last representable
                    // millisecond of the day, which lets a window end at midnight. The seconds
                    // digits are ignored here, so "240030" maps the same way, while other hour
                    // values of 24 or more throw below.
                    if (iHour == 24 && iMin == 0)
                    {
                        iHour = 23;
                        iMin = 59;
                        iSec = 59;
                        iMilli = 999;
                    }
                    try
                    {
                        if (idxFromTo == 0)
                            CommandLineArgs.DatabaseReportGeneratorArgs.FromTimeRepetitive = new DateTime(2000, 1, 1, iHour, iMin, iSec, iMilli);
                        else
                            CommandLineArgs.DatabaseReportGeneratorArgs.ToTimeRepetitive = new DateTime(2000, 1, 1, iHour, iMin, iSec, iMilli);
                    }
                    catch (Exception)
                    {
                        CommandLineArgs.DatabaseReportGeneratorArgs.FromTimeRepetitive = new DateTime();
                        CommandLineArgs.DatabaseReportGeneratorArgs.ToTimeRepetitive = new DateTime();
                    }
                }
            }
        }
    }
}
