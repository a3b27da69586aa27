using System;
using System.Diagnostics;
using System.IO;

// Test classes run one after another: Mono 6.8 now and then crashes the test host (SIGSEGV in its
// class loader) when several test classes start at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the built programs under Mono as a user does, each in a new working folder.
    /// </summary>
    static class Programs
    {
        public static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent.Name;

        public static string FentaRa => Exe("FentaRa/src", "FentaRa.exe");
        public static string MailerService => Exe("MailerService/src", "MailerService.exe");
        public static string Lorleto => Exe("lorleto/src", "lorleto.exe");

        static string Exe(string project, string name) => Path.Combine(Root, project, "bin", Configuration, "net48", name);

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "All.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string NewWorkDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tools-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs exe with Mono in workDir and returns what it printed.</summary>
        public static string Run(string exe, string workDir, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(exe + " did not end");
                }
                return output + error.Result;
            }
        }
    }
}
