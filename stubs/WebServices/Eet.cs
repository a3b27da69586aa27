// Stand-in for the Czech EET sales-registration service (EETServiceSOAP v3). It verifies the
// envelope's signature and the message's PKP and BKP against the certificate the message carries,
// and answers in the EET v3 Odpoved format: a new FIK, or Chyba with EET's code and text.
namespace WebServices
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    static class Eet
    {
        static readonly XNamespace Ns = "http://fs.mfcr.cz/eet/schema/v3";
        const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        /// <summary>Resolves references to elements that carry wsu:Id, as WS-Security uses.</summary>
        class WsuSignedXml : SignedXml
        {
            public WsuSignedXml(XmlDocument document) : base(document) { }

            public override XmlElement GetIdElement(XmlDocument document, string id)
            {
                return base.GetIdElement(document, id)
                    ?? document.SelectNodes("//*").OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("Id", WsuNs) == id);
            }
        }

        public static Reply Handle(string body)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(body);
            var token = document.GetElementsByTagName("BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd")[0];
            var certificate = new X509Certificate2(Convert.FromBase64String(token.InnerText));
            var trzba = XDocument.Parse(document.GetElementsByTagName("Trzba", Ns.NamespaceName)[0].OuterXml).Root;
            var header = trzba.Element(Ns + "Hlavicka");
            var data = trzba.Element(Ns + "Data");
            string pkp = trzba.Element(Ns + "KontrolniKody").Element(Ns + "pkp").Value;
            string bkp = trzba.Element(Ns + "KontrolniKody").Element(Ns + "bkp").Value;
            string uuid = (string)header.Attribute("uuid_zpravy");

            var signature = new WsuSignedXml(document);
            signature.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            if (!signature.CheckSignature(certificate, true))
                return Chyba(uuid, bkp, 4, "Neplatny podpis SOAP zpravy");

            byte[] pkpBytes = Convert.FromBase64String(pkp);
            string expectedBkp;
            using (var sha1 = SHA1.Create())
            {
                string hex = BitConverter.ToString(sha1.ComputeHash(pkpBytes)).Replace("-", "");
                expectedBkp = string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 8, 8)));
            }
            string fields = string.Join("|", new[] { "dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba" }.Select(n => (string)data.Attribute(n)));
            var publicKey = (RSACryptoServiceProvider)certificate.PublicKey.Key;
            if (bkp != expectedBkp || !publicKey.VerifyData(Encoding.ASCII.GetBytes(fields), "SHA256", pkpBytes))
                return Chyba(uuid, bkp, 5, "Neplatny kontrolni bezpecnostni kod poplatnika (BKP) nebo podpisovy kod (PKP)");
            // A DIČ that does not match the certificate is rejected here with Chyba kod 6, whereas
            // EET accepts such a message and reports this as Varovani kod 1.
            if (!certificate.Subject.Contains((string)data.Attribute("dic_popl")))
                return Chyba(uuid, bkp, 6, "DIC poplatnika v datove zprave se neshoduje s DIC v certifikatu");
            if ((string)header.Attribute("overeni") == "true")
                return Chyba(uuid, bkp, 0, "Datova zprava evidovane trzby v overovacim modu byla zpracovana");

            string fik = Guid.NewGuid() + "-" + new Random().Next(256).ToString("x2");
            return Answer(new XElement(Ns + "Hlavicka", new XAttribute("uuid_zpravy", uuid), new XAttribute("bkp", bkp), new XAttribute("dat_prij", Now())),
                new XElement(Ns + "Potvrzeni", new XAttribute("fik", fik)));
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture);
        }

        static Reply Chyba(string uuid, string bkp, int kod, string text)
        {
            return Answer(new XElement(Ns + "Hlavicka", new XAttribute("uuid_zpravy", uuid), new XAttribute("bkp", bkp), new XAttribute("dat_odmit", Now())),
                new XElement(Ns + "Chyba", new XAttribute("kod", kod), kod == 0 ? new XAttribute("test", "true") : null, text));
        }

        static Reply Answer(params XElement[] content)
        {
            return new Reply { Body = Program.Envelope(new XElement(Ns + "Odpoved", new XAttribute(XNamespace.Xmlns + "eet", Ns), content)) };
        }
    }
}
