using System;
using System.Linq;
using System.IO;
namespace FentaRa.CSSZBrasalin.UtilityClasses
{
	public static class Logger
	{
		
		
		/// <summary>
		/// Logging is off by default. When it is on, each call opens, appends one line to
		/// CSSZBrasalin_log.txt in the working directory, and closes the file again.
		/// </summary>
		public static bool LogON = false;
		public static void LogMessage(string loggedFromClass, string message)
		{
			
			if (LogON)
			{
				FileStream fileStream = new FileStream("CSSZBrasalin_log.txt", FileMode.Append, FileAccess.Write, FileShare.Write);
				StreamWriter streamWriter = new StreamWriter(fileStream);
				// Each line has the format timestamp;class;message.
				streamWriter.WriteLine(DateTime.Now.ToString() + ";" + loggedFromClass + ";" + message);
				streamWriter.Flush();
				streamWriter.Close();
				fileStream.Close();
				streamWriter.Dispose();
				fileStream.Dispose();
			}
		}
		public static void LogEmptyLine()
		{
			
			if (LogON)
			{


				FileStream fileStream = new FileStream("CSSZBrasalin_log.txt", FileMode.Append, FileAccess.Write, FileShare.Write);
				StreamWriter streamWriter = new StreamWriter(fileStream);
				streamWriter.WriteLine();
				streamWriter.Flush();
				streamWriter.Close();
				fileStream.Close();


				streamWriter.Dispose();
				fileStream.Dispose();
			}
		}
	}
}
