/*
 * Returns the version of the assembly containing this code, recorded in mail result files.
 */
namespace MailerService.UtilityClasses
{
    using System.Reflection;

    public static class UtilityClass
    {
        public static System.Version getRunningVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
