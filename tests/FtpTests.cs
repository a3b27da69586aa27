using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FentaRa -a FTP against the FTP server (FTP_PORT, FTP_ROOT) and the SSH server on port 22
    /// (SFTP_USER, SFTP_PASSWORD, SFTP_HOME) that tests/run starts.
    /// </summary>
    public class FtpTests
    {
        static string Upload(string work, string url, string user, string password, int useSftp, string remoteName)
        {
            new XElement("FTPConfig",
                new XElement("URL", url),
                new XElement("UserName", user),
                new XElement("Password", password),
                new XElement("LocalFilePath", "upload.bin"),
                new XElement("FTPFilePath", remoteName),
                new XElement("UseSFTP", useSftp))
                .Save(Path.Combine(work, "ftp.xml"));

            Programs.Run(Programs.FentaRa, work, "-a", "FTP", "-i", "ftp.xml", "-o", "result.xml");

            return File.ReadAllText(Path.Combine(work, "result.xml"));
        }

        static byte[] WriteUpload(string work)
        {
            var data = new byte[5000];
            new Random().NextBytes(data);
            File.WriteAllBytes(Path.Combine(work, "upload.bin"), data);
            return data;
        }

        [Fact]
        public void UploadsByFtp()
        {
            string work = Programs.NewWorkDir();
            var data = WriteUpload(work);
            string remoteName = Guid.NewGuid().ToString("N") + ".bin";

            string result = Upload(work, "ftp://127.0.0.1:" + Environment.GetEnvironmentVariable("FTP_PORT"), "tester", "secret", 0, remoteName);

            Assert.Contains("226", result);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT"), remoteName)));
        }

        [Fact]
        public void UploadsBySftp()
        {
            string work = Programs.NewWorkDir();
            var data = WriteUpload(work);
            string remoteName = Guid.NewGuid().ToString("N") + ".bin";

            string result = Upload(work, "127.0.0.1", Environment.GetEnvironmentVariable("SFTP_USER"), Environment.GetEnvironmentVariable("SFTP_PASSWORD"), 1, remoteName);

            Assert.Contains("<result>Success</result>", result);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Environment.GetEnvironmentVariable("SFTP_HOME"), remoteName)));
        }

        [Fact]
        public void SftpWithWrongPasswordGivesError()
        {
            string work = Programs.NewWorkDir();
            WriteUpload(work);

            string result = Upload(work, "127.0.0.1", Environment.GetEnvironmentVariable("SFTP_USER"), "wrong", 1, "never.bin");

            Assert.Contains("<result>Error</result>", result);
            Assert.Contains("<errorMessage>Permission denied", result);
        }
    }
}
