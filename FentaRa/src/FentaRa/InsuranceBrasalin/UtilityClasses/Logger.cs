/*
 * Appends diagnostic lines to INSBrasalin_log.txt in the working directory, but only while the
 * static LogON flag is true. Each call opens, writes and closes the file, so no handle stays open
 * between calls.
 */
using System;
using System.IO;

namespace FentaRa.InsuranceBrasalin.UtilityClasses
{
    public static class Logger
    {
        /// <summary>
        /// The flag is false by default, so nothing is written until a caller sets it.
        /// </summary>
        public static bool LogON = false;
        public static void LogMessage(string loggedFromClass, string message)
        {

            if (LogON == true)
            {
                // Lines are appended to INSBrasalin_log.txt in the working directory as
                // timestamp;source;message. FileShare.Write lets another writer hold the file open
                // at the same time.
                FileStream _fs = new FileStream("INSBrasalin_log.txt", FileMode.Append, FileAccess.Write, FileShare.Write);
                StreamWriter _w = new StreamWriter(_fs);
                _w.WriteLine(DateTime.Now.ToString() + ";" + loggedFromClass + ";" + message);
                _w.Flush();
                _w.Close();
                _fs.Close();

                _w.Dispose();
                _fs.Dispose();
            }

        }

        /// <summary>
        /// Writes a blank separator line, following the same flag and file rules as LogMessage.
        /// </summary>
        public static void LogEmptyLine()
        {

            if (LogON == true)
            {
                FileStream _fs = new FileStream("INSBrasalin_log.txt", FileMode.Append, FileAccess.Write, FileShare.Write);
                StreamWriter _w = new StreamWriter(_fs);
                _w.WriteLine();
                _w.Flush();
                _w.Close();
                _fs.Close();

                _w.Dispose();
                _fs.Dispose();
            }

        }
    }
}
