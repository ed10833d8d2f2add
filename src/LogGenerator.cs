using System;
using System.IO;

namespace Document_Viewer
{
    /// <summary>
    /// Appends timestamped lines to name.log in the Logs folder under the user's local application
    /// data.
    /// </summary>
    public class LogGenerator
    {
        private static readonly object WriteLock = new object();
        private readonly string m_logFilePath;

        public LogGenerator(string name)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Document_Viewer", "Logs");
            m_logFilePath = Path.Combine(folder, name + ".log");
        }

        public void WriteLog(string message)
        {
            // One lock for every log, since the jobs log from worker threads too.
            lock (WriteLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_logFilePath));
                File.AppendAllText(m_logFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }

        public void WriteLog(string message, int line, string method)
        {
            WriteLog(method + " (" + line + "): " + message);
        }
    }
}
