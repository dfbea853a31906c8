using System;
using System.IO;

namespace Valdevel.Tools
{
    /// <summary>
    /// A log file, LogPath\name.log, of timestamped lines. ErrorInstance is the program's error
    /// log; a new log starts in the error log's folder.
    /// </summary>
    public class Log
    {
        public static readonly Log ErrorInstance = new Log("Error");

        readonly string m_Name;
        readonly object m_Lock = new object();
        string m_LogPath;

        /// <summary>
        /// The folder of the log file; it is created when missing.
        /// </summary>
        public string LogPath
        {
            get
            {
                return m_LogPath;
            }
            set
            {
                Extension.CreateDirectory(value);
                m_LogPath = value;
            }
        }

        /// <summary>
        /// BackupLog moves a log file of this many bytes or more aside.
        /// </summary>
        public long Logsize { get; set; }

        /// <summary>
        /// Also writes each line to the console.
        /// </summary>
        public bool ConsoleLog { get; set; }

        public string FileName
        {
            get
            {
                return Path.Combine(LogPath, m_Name + ".log");
            }
        }

        public Log(string name)
        {
            m_Name = name;
            // The error log itself is made while ErrorInstance is still null.
            LogPath = ErrorInstance == null ? Path.GetTempPath() : ErrorInstance.LogPath;
            Logsize = 1024 * 1024;
        }

        /// <summary>
        /// Appends one line to the error log.
        /// </summary>
        public static void Error(string text)
        {
            ErrorInstance.Append(text);
        }

        /// <summary>
        /// A log file of Logsize bytes or more becomes name.bak, replacing an older one.
        /// </summary>
        public void BackupLog()
        {
            lock (m_Lock)
            {
                FileInfo file = new FileInfo(FileName);
                if (file.Exists && file.Length >= Logsize)
                {
                    string backup = Path.ChangeExtension(FileName, ".bak");
                    File.Delete(backup);
                    file.MoveTo(backup);
                }
            }
        }

        public void Append(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text;
            lock (m_Lock)
            {
                File.AppendAllText(FileName, line + Environment.NewLine);
            }
            if (ConsoleLog)
            {
                Console.WriteLine(line);
            }
        }
    }
}
