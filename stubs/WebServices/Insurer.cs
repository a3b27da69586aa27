// Stand-in for a health insurer's service that takes signed Komunikace messages (form field
// "request"). It verifies the detached PKCS#7 signature in Podpis against the certificates it
// accepts (the .crt/.cer files in the folder given as certs=DIR) and answers a protocol in Soubor.
namespace WebServices
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;

    static class Insurer
    {
        public static Reply Handle(string body)
        {
            string request = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p[0] == "request").Select(p => WebUtility.UrlDecode(p[1])).Single();
            var document = new XmlDocument();
            document.LoadXml(request);
            XmlNode komunikace = document.SelectSingleNode("/Komunikace");
            XmlNode podpis = komunikace.SelectNodes("Podpis").Cast<XmlNode>().Last();
            komunikace.RemoveChild(podpis);

            string signedText;
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(writer))
                    komunikace.WriteContentTo(xmlWriter);
                signedText = writer.ToString().Trim();
            }
            string armored = podpis.InnerText.Replace("-----BEGIN PKCS7-----", "").Replace("-----END PKCS7-----", "");
            var signature = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(signedText)), true);
            try
            {
                signature.Decode(Convert.FromBase64String(armored));
                signature.CheckSignature(AcceptedCertificates(), true);
            }
            catch (Exception e)
            {
                return Answer("<Stav>CHYBA</Stav><Zprava>" + System.Security.SecurityElement.Escape("Podpis nelze ověřit: " + e.Message) + "</Zprava>");
            }

            Encoding encoding = Encoding.GetEncoding(document.ChildNodes.OfType<XmlDeclaration>().First().Encoding);
            string protocol = "Protokol o přijetí zprávy: podpis ověřen, přijaté prvky: "
                + string.Join(", ", komunikace.ChildNodes.OfType<XmlElement>().Select(e => e.Name));
            return Answer("<Stav>OK</Stav><Soubor>" + Convert.ToBase64String(encoding.GetBytes(protocol)) + "</Soubor>");
        }

        static X509Certificate2Collection AcceptedCertificates()
        {
            var accepted = new X509Certificate2Collection();
            foreach (string file in Directory.GetFiles(Program.Settings["certs"]).Where(f => f.EndsWith(".crt") || f.EndsWith(".cer")))
                accepted.Add(new X509Certificate2(file));
            return accepted;
        }

        static Reply Answer(string content)
        {
            return new Reply { Body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Odpoved>" + content + "</Odpoved>" };
        }
    }
}
