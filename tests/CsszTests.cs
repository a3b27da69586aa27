using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FentaRa -a CSSZ against the gateway stand-in; tests/run made the gateway's key pair
    /// (GATEWAY_CER for -s) and the signer's certificate (SIGNER_SERIAL) in the store.
    /// </summary>
    public class CsszTests
    {
        static readonly string Gateway = Environment.GetEnvironmentVariable("STUB_URL") + "/cssz";

        /// <summary>
        /// A hand-made GovTalk poll carrying the CorrelationID, sent with -t i instead of the -t e
        /// used for submission.
        /// </summary>
        static XDocument Poll(string work, string correlationId)
        {
            File.WriteAllText(Path.Combine(work, "poll.xml"),
                "<GovTalkMessage xmlns=\"http://www.govtalk.gov.uk/CM/envelope\"><EnvelopeVersion>2.0</EnvelopeVersion><Header><MessageDetails>"
                + "<Class>VREP</Class><Qualifier>poll</Qualifier><CorrelationID>" + correlationId + "</CorrelationID></MessageDetails></Header>"
                + "<GovTalkDetails><Keys /></GovTalkDetails><Body /></GovTalkMessage>");

            Programs.Run(Programs.FentaRa, work, "-a", "CSSZ", "-t", "i", "-i", "poll.xml", "-c", "CZ1212121218", "-u", Gateway, "-o", "poll-answer.xml");

            return XDocument.Load(Path.Combine(work, "poll-answer.xml"));
        }

        [Fact]
        public void SubmitsFilingAndPollsReceipt()
        {
            string work = Programs.NewWorkDir();
            // FentaRa runs in the work folder, so govtalk.xml is copied there next to the filing.
            File.Copy(Path.Combine(Path.GetDirectoryName(Programs.FentaRa), "govtalk.xml"), Path.Combine(work, "govtalk.xml"));
            File.WriteAllText(Path.Combine(work, "filing.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><NemocenskePodani><Zamestnavatel>Firma s.r.o.</Zamestnavatel><Certifikat>CertificateHere</Certifikat></NemocenskePodani>");

            Programs.Run(Programs.FentaRa, work, "-a", "CSSZ", "-t", "e", "-i", "filing.xml", "-c", "CZ1212121218",
                "-s", Environment.GetEnvironmentVariable("GATEWAY_CER"), "-u", Gateway, "-o", "answer.xml");

            string correlationId = XDocument.Load(Path.Combine(work, "answer.xml")).Descendants().Single(e => e.Name.LocalName == "CorrelationID").Value;
            // The signer's serial must appear between semicolons in FentaRa.exp.
            Assert.Contains(";" + Environment.GetEnvironmentVariable("SIGNER_SERIAL") + ";", File.ReadAllText(Path.Combine(work, "FentaRa.exp")));
            // The gateway encrypts the receipt to the signer's certificate. Finding Potvrzeni in
            // the answer shows FentaRa decrypted and decompressed it.
            var receipt = Poll(work, correlationId).Root.Element("Potvrzeni");
            // The gateway names the receipt after the filing's root element.
            Assert.Equal("NemocenskePodani", receipt.Element("Podani").Value);
            Assert.Equal(correlationId, receipt.Element("CorrelationID").Value);
        }

        [Fact]
        public void SubmitsFilingWithoutOutputPath()
        {
            string work = Programs.NewWorkDir();
            File.Copy(Path.Combine(Path.GetDirectoryName(Programs.FentaRa), "govtalk.xml"), Path.Combine(work, "govtalk.xml"));
            File.WriteAllText(Path.Combine(work, "filing.xml"), "<NemocenskePodani><Zamestnavatel>Firma s.r.o.</Zamestnavatel></NemocenskePodani>");

            Programs.Run(Programs.FentaRa, work, "-a", "CSSZ", "-t", "e", "-i", "filing.xml", "-c", "CZ1212121218",
                "-s", Environment.GetEnvironmentVariable("GATEWAY_CER"), "-u", Gateway);

            // Without -o the run must still succeed: no error file, and FentaRa.exp written.
            Assert.False(File.Exists(Path.Combine(work, "fentaRaError.xml")));
            Assert.True(File.Exists(Path.Combine(work, "FentaRa.exp")));
        }

        [Fact]
        public void PollForUnknownIdSavesGatewayError()
        {
            string work = Programs.NewWorkDir();

            var answer = Poll(work, "UNKNOWN");

            // An unknown id gives a GovTalk error whose Text repeats the id.
            Assert.Equal("error", answer.Descendants().Single(e => e.Name.LocalName == "Qualifier").Value);
            Assert.Contains("UNKNOWN", answer.Descendants().Single(e => e.Name.LocalName == "Text").Value);
        }
    }
}
