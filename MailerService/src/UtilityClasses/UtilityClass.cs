/*
 * Returns this program's assembly version, which goes into each result record.
 */
using System;

namespace MailerService.UtilityClasses
{
    public static class UtilityClass
    {
        public static Version getRunningVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
