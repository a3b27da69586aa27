using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MailerService.exe and FentaRa -a MAIL against the SMTP server that tests/run starts
    /// (SMTP_PORT); the server prints every message it gets into SMTP_LOG.
    /// </summary>
    public class MailTests
    {
        static string Run(string program, string work, bool withResult = true)
        {
            string[] result = withResult ? new[] { "-o", "result.xml" } : new string[0];
            if (program == "MailerService")
                return Programs.Run(Programs.MailerService, work, new[] { "-i", "job.xml" }.Concat(result).ToArray());
            else
                return Programs.Run(Programs.FentaRa, work, new[] { "-a", "MAIL", "-i", "job.xml" }.Concat(result).ToArray());
        }

        static void WriteJob(string work, string subject, bool withPort)
        {
            File.WriteAllText(Path.Combine(work, "report.txt"), "attached");
            new XElement("mailJob",
                new XElement("message",
                    new XElement("from", "sender@example.com"),
                    new XElement("to", "boss@example.com"),
                    new XElement("cc", "first@example.com; second@example.com;"),
                    new XElement("subject", subject),
                    new XElement("body", "<p>Dobrý den</p>"),
                    new XElement("answerRequired", "true")),
                new XElement("smtp",
                    new XElement("host", "127.0.0.1"),
                    withPort ? new XElement("port", Environment.GetEnvironmentVariable("SMTP_PORT")) : null,
                    new XElement("ssl", "false"),
                    new XElement("timeout", "20000")),
                new XElement("attachments", new XElement("file", "report.txt")))
                .Save(Path.Combine(work, "job.xml"));
        }

        static string ReceivedMessage(string subject)
        {
            for (int i = 0; i < 50; i++)
            {
                string log = File.ReadAllText(Environment.GetEnvironmentVariable("SMTP_LOG"));
                int at = log.IndexOf("Subject: " + subject);
                if (at >= 0)
                {
                    int start = log.LastIndexOf("MESSAGE FOLLOWS", at);
                    return log.Substring(start, log.IndexOf("END MESSAGE", at) - start);
                }
                Thread.Sleep(100);
            }
            return "";
        }

        [Theory]
        [InlineData("MailerService")]
        [InlineData("FentaRa")]
        public void SendsMessageWithCopiesAndAttachment(string program)
        {
            string work = Programs.NewWorkDir();
            string subject = "Report " + Guid.NewGuid().ToString("N");
            WriteJob(work, subject, true);

            Run(program, work);

            string message = ReceivedMessage(subject);
            Assert.Contains("To: boss@example.com", message);
            Assert.Contains("Cc: first@example.com, second@example.com", message);
            Assert.Contains("Disposition-Notification-To: sender@example.com", message);
            Assert.Contains("filename=report.txt", message);
            Assert.Equal("Success", XDocument.Load(Path.Combine(work, "result.xml")).Root.Element("result").Value);
            Assert.False(File.Exists(Path.Combine(work, "job.xml")));
        }

        [Theory]
        [InlineData("MailerService")]
        [InlineData("FentaRa")]
        public void JobWithoutPortGivesErrorResult(string program)
        {
            string work = Programs.NewWorkDir();
            WriteJob(work, "no port", false);

            Run(program, work);

            var result = XDocument.Load(Path.Combine(work, "result.xml")).Root;
            Assert.Equal("Error", result.Element("result").Value);
            Assert.NotEqual("", result.Element("exception").Value.Trim());
            Assert.False(File.Exists(Path.Combine(work, "job.xml")));
        }

        [Theory]
        [InlineData("MailerService")]
        [InlineData("FentaRa")]
        public void FailedJobWithoutResultPathIsNotSilent(string program)
        {
            string work = Programs.NewWorkDir();
            WriteJob(work, "no port, no result", false);

            string output = Run(program, work, false);

            Assert.Contains("Unhandled Exception", output);
        }
    }
}
