/*
 * Starts FentaRa and lorleto.exe through Programs.Run, each test in a fresh working folder, then
 * reads the out.xml they leave there. Requests are either raw SOAP envelopes written to request
 * files or a DIC passed on the command line. FentaRa takes dash flags and lorleto takes key=value
 * words. Unreliable and AssertIsirRecord load out.xml, so they only work after Run has returned.
 * Run's printed output is ignored except where a test checks for an error.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ADIS and ISIR queries from FentaRa -a SOAP and lorleto.exe against the stand-ins in
    /// stubs/WebServices, which tests/run starts on STUB_URL.
    /// </summary>
    public class SoapTests
    {
        /// <summary>
        /// If STUB_URL is unset, the null concatenates as an empty string, which leaves only the
        /// bare path.
        /// </summary>
        static readonly string Adis = Environment.GetEnvironmentVariable("STUB_URL") + "/adis";
        static readonly string Isir = Environment.GetEnvironmentVariable("STUB_URL") + "/isir";

        /// <summary>
        /// Each DIC becomes its own dic element in a single request, so AdisRequest("12345678",
        /// "87654321") asks about both at once. Values are inserted without XML escaping.
        /// </summary>
        static string AdisRequest(params string[] dics) =>
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>"
            + "<StatusNespolehlivyPlatceRequest xmlns=\"http://adis.mfcr.cz/rozhraniCRPDPH/\">"
            + string.Concat(dics.Select(d => "<dic>" + d + "</dic>"))
            + "</StatusNespolehlivyPlatceRequest></soapenv:Body></soapenv:Envelope>";

        /// <summary>
        /// The ic is inserted unescaped into the one ic element under the typ-prefixed request
        /// element.
        /// </summary>
        static string IsirRequest(string ic) =>
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:typ=\"http://isirws.cca.cz/types/\"><soapenv:Body>"
            + "<typ:getIsirWsCuzkDataRequest><ic>" + ic + "</ic></typ:getIsirWsCuzkDataRequest></soapenv:Body></soapenv:Envelope>";

        /// <summary>
        /// Matches on local name, so the response namespace does not matter. Load throws if out.xml
        /// was not written. Single throws on zero or several matches for the DIC, so a failed or
        /// duplicated answer fails the test here.
        /// </summary>
        static string Unreliable(string work, string dic) => XDocument.Load(Path.Combine(work, "out.xml"))
            .Descendants().Single(e => e.Name.LocalName == "statusPlatceDPH" && (string)e.Attribute("dic") == dic)
            .Attribute("nespolehlivyPlatce").Value;

        static void AssertIsirRecord(string work)
        {
            // Exactly one data element must be present in the answer.
            var data = XDocument.Load(Path.Combine(work, "out.xml")).Descendants("data").Single();
            Assert.Equal("Stavby Morava s.r.o.", data.Element("nazevOsoby").Value);
            Assert.Equal("KONKURS", data.Element("druhStavRizeni").Value);
        }

        [Fact]
        public void FentaRaAsksAdisByDic()
        {
            string work = Programs.NewWorkDir();

            Programs.Run(Programs.FentaRa, work, "-a", "SOAP", "-d", "12345678", "-u", Adis, "-o", "out.xml");

            Assert.Equal("ANO", Unreliable(work, "12345678"));
        }

        [Fact]
        public void FentaRaSendsAdisRequestFile()
        {
            string work = Programs.NewWorkDir();
            File.WriteAllText(Path.Combine(work, "request.xml"), AdisRequest("12345678", "87654321"));

            Programs.Run(Programs.FentaRa, work, "-a", "SOAP", "-i", "request.xml", "-u", Adis, "-o", "out.xml");

            Assert.Equal("ANO", Unreliable(work, "12345678"));
            Assert.Equal("NE", Unreliable(work, "87654321"));
        }

        [Fact]
        public void FentaRaAsksIsir()
        {
            string work = Programs.NewWorkDir();
            File.WriteAllText(Path.Combine(work, "isir.xml"), IsirRequest("25596641"));

            Programs.Run(Programs.FentaRa, work, "-a", "SOAP", "-s", "ISIR", "-i", "isir.xml", "-u", Isir, "-o", "out.xml");

            AssertIsirRecord(work);
        }

        [Fact]
        public void FentaRaLogsRefusedRequest()
        {
            string work = Programs.NewWorkDir();
            // The log is expected beside FentaRa.exe rather than in the working folder. It is
            // deleted first so that a log left by an earlier run cannot satisfy the assertion.
            string log = Path.Combine(Path.GetDirectoryName(Programs.FentaRa), "log.txt");
            File.Delete(log);
            // An unclosed element is not well-formed XML, so the request cannot be sent as is.
            File.WriteAllText(Path.Combine(work, "request.xml"), "<broken>");

            Programs.Run(Programs.FentaRa, work, "-a", "SOAP", "-i", "request.xml", "-u", Adis, "-o", "out.xml", "-l", "1");

            Assert.Contains("Chyba programu", File.ReadAllText(log));
            Assert.False(File.Exists(Path.Combine(work, "out.xml")));
        }

        [Fact]
        public void LorletoAsksAdisByDicWithLog()
        {
            string work = Programs.NewWorkDir();

            // For lorleto, log=1 puts log.txt in the working folder.
            Programs.Run(Programs.Lorleto, work, "dic=87654321", "destination=" + Adis, "opath=out.xml", "log=1");

            Assert.Equal("NE", Unreliable(work, "87654321"));
            Assert.Contains("Nalezen parametr DIC: 87654321", File.ReadAllText(Path.Combine(work, "log.txt")));
        }

        [Fact]
        public void LorletoWithoutLogDoesNotHideRefusedRequest()
        {
            string work = Programs.NewWorkDir();
            File.WriteAllText(Path.Combine(work, "request.xml"), "<broken>");

            // Without log= the failure must show in the printed text; Run returns stdout followed
            // by stderr, so it may come from either.
            string output = Programs.Run(Programs.Lorleto, work, "ipath=request.xml", "destination=" + Adis, "opath=out.xml");

            Assert.Contains("Unhandled Exception", output);
            Assert.False(File.Exists(Path.Combine(work, "out.xml")));
        }

        [Fact]
        public void LorletoSkipsWordWithoutValueAndTakesLastOfRepeatedKey()
        {
            string work = Programs.NewWorkDir();

            // The expected result shows the later dic= overrides the earlier one, and the bare
            // word verbose, having no '=', must not stop the run.
            Programs.Run(Programs.Lorleto, work, "dic=12345678", "dic=87654321", "verbose", "destination=" + Adis, "opath=out.xml");

            Assert.Equal("NE", Unreliable(work, "87654321"));
        }

        [Fact]
        public void LorletoAsksIsir()
        {
            string work = Programs.NewWorkDir();
            File.WriteAllText(Path.Combine(work, "isir.xml"), IsirRequest("25596641"));

            Programs.Run(Programs.Lorleto, work, "stype=ISIR", "ipath=isir.xml", "destination=" + Isir, "opath=out.xml");

            AssertIsirRecord(work);
        }
    }
}
