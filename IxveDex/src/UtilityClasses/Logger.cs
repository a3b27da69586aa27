namespace IxveDex.UtilityClasses
{
    using System;
    using System.IO;

    public static class Logger
    {
        /// <summary>
        /// Logging is off unless /LogON sets LogON to true. Lines are appended to IxveDex_log.txt in
        /// the working directory as timestamp;source;message.
        /// </summary>
        public static bool LogON = false;

        public static void LogMessage(string loggedFromClass, string message)
        {
            if (LogON == true)
            {
                using (StreamWriter _w = new StreamWriter(new FileStream("IxveDex_log.txt", FileMode.Append, FileAccess.Write, FileShare.Write)))
                {
                    _w.WriteLine(DateTime.Now.ToString() + ";" + loggedFromClass + ";" + message);
                }
            }
        }

        public static void LogEmptyLine()
        {
            if (LogON == true)
            {
                using (StreamWriter _w = new StreamWriter(new FileStream("IxveDex_log.txt", FileMode.Append, FileAccess.Write, FileShare.Write)))
                {
                    _w.WriteLine();
                }
            }
        }
    }
}
