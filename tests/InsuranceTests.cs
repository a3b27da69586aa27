using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FentaRa -a INS against the insurer stand-in, which accepts only the signer certificate that
    /// tests/run made and put into Mono's CurrentUser "My" store.
    /// </summary>
    public class InsuranceTests
    {
        static XElement Send(string work, string certificate)
        {
            string davka = "<?xml version=\"1.0\" encoding=\"ibm852\"?>\n<Komunikace>\n  <Hlavicka><Odesilatel>Nemocnice Žďár</Odesilatel></Hlavicka>\n  <Davka typ=\"1\">Účet č. 5</Davka>\n</Komunikace>\n";
            File.WriteAllText(Path.Combine(work, "davka.xml"), davka, Encoding.GetEncoding("ibm852"));

            Programs.Run(Programs.FentaRa, work, "-a", "INS", "-i", "davka.xml", "-u", Environment.GetEnvironmentVariable("STUB_URL") + "/insurer", "-c", certificate, "-o", "answer.xml");

            return XDocument.Load(Path.Combine(work, "answer.xml")).Root;
        }

        [Fact]
        public void SignsAndSendsMessage()
        {
            string work = Programs.NewWorkDir();

            var answer = Send(work, "CZ1212121218");

            Assert.Equal("Protokol o přijetí zprávy: podpis ověřen, přijaté prvky: Hlavicka, Davka", answer.Element("Soubor").Value);
            string sent = File.ReadAllText(Path.Combine(work, "messageToSend.xml"), Encoding.GetEncoding("ibm852"));
            Assert.Equal("Podpis", XDocument.Parse(sent).Root.Elements().Last().Name.LocalName);
            Assert.Contains("-----BEGIN PKCS7-----", sent);
        }

        [Fact]
        public void SignatureOfUnknownCertificateIsRefused()
        {
            string work = Programs.NewWorkDir();

            var answer = Send(work, "Other Signer");

            Assert.Null(answer.Element("Soubor"));
            Assert.StartsWith("Podpis nelze ověřit", answer.Element("Zprava").Value);
        }
    }
}
