/*
 * Provides two process-wide helpers: one returns the version of the assembly that contains this
 * class, and one holds a static StringBuilder that any caller can append exception text to or
 * replace.
 */
using System;
using System.Reflection;
using System.Text;

namespace FentaRa.GlobalClasses
{
    public static class GlobalUtilityClass
    {
        #region Získání verze aplikace
        ///
        /// <summary>
        /// Získání programové verze pro informační hlášku.
        /// </summary>
        /// <returns>Data version.</returns>
        public static Version getRunningVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
        #endregion


        #region ExceptionStringBuilder

        /// <summary>
        /// One builder is shared by every caller, so text appended anywhere is visible everywhere
        /// until the setter swaps in a new instance.
        /// </summary>
        private static StringBuilder exceptionStringBuilder = new StringBuilder();

        public static StringBuilder ExceptionStringBuilder { get => exceptionStringBuilder; set => exceptionStringBuilder = value; }
        #endregion

    }
}
