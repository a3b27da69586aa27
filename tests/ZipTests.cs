/*
 * Runs FentaRa's ZIP job, an unknown job name and failing tools in fresh working folders, then
 * inspects the files left behind. The ZIP test reopens the archive with Ionic.Zip to check each
 * entry is encrypted and decrypts to the text written. The error tests only check that
 * fentaRaError.xml loads and holds the expected element.
 */
using System.IO;
using System.Xml.Linq;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    public class ZipTests
    {
        [Fact]
        public void ZipsFolderWithPassword()
        {
            string work = Programs.NewWorkDir();
            Directory.CreateDirectory(Path.Combine(work, "data"));
            File.WriteAllText(Path.Combine(work, "data", "a.txt"), "first");
            File.WriteAllText(Path.Combine(work, "data", "b.txt"), "second");
            // The & is written as &amp;, so the program must unescape it to create R&D.zip and
            // escape it again in result.xml.
            File.WriteAllText(Path.Combine(work, "zip.xml"),
                "<ZIPConfig><FolderPathToZIP>data</FolderPathToZIP><OutputZIPFilePath>R&amp;D.zip</OutputZIPFilePath><Password>secret</Password></ZIPConfig>");

            Programs.Run(Programs.FentaRa, work, "-a", "ZIP", "-i", "zip.xml", "-o", "result.xml");

            // The space before > is matched literally, so this checks the exact text written, not
            // just the XML.
            Assert.Contains("<result>R&amp;D.zip</result >", File.ReadAllText(Path.Combine(work, "result.xml")));
            using (var zip = ZipFile.Read(Path.Combine(work, "R&D.zip")))
            {
                Assert.Equal(2, zip.Count);
                foreach (var entry in zip)
                {
                    Assert.True(entry.UsesEncryption);
                    using (var stream = new MemoryStream())
                    {
                        entry.ExtractWithPassword(stream, "secret");
                        Assert.Equal(entry.FileName == "a.txt" ? "first" : "second", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
                    }
                }
            }
        }

        [Fact]
        public void UnknownApplicationWritesErrorReport()
        {
            string work = Programs.NewWorkDir();

            // job.xml is never created; the error report must still appear for the unknown -a
            // value.
            Programs.Run(Programs.FentaRa, work, "-a", "NOTHING", "-i", "job.xml");

            var report = XDocument.Load(Path.Combine(work, "fentaRaError.xml"));
            Assert.Equal("Error", report.Root.Element("result").Value);
        }

        [Theory]
        [InlineData("ZIP")]
        [InlineData("FTP")]
        [InlineData("INS")]
        [InlineData("CSSZ")]
        public void ToolErrorWithAmpersandWritesErrorReport(string application)
        {
            string work = Programs.NewWorkDir();

            // R&D.xml is never created, so each tool fails. The report only loads if the & in the
            // exception text was escaped, and Value gives it back unescaped.
            Programs.Run(Programs.FentaRa, work, "-a", application, "-t", "i", "-u", "http://127.0.0.1:9/", "-i", "R&D.xml");

            var report = XDocument.Load(Path.Combine(work, "fentaRaError.xml"));
            Assert.Contains("R&D.xml", report.Root.Element("exception").Value);
        }
    }
}
