// Stand-in for the ADIS service of the Czech tax administration that answers whether a VAT payer
// is unreliable (StatusNespolehlivyPlatce). The statuses come from adis.txt.
namespace WebServices
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    static class Adis
    {
        static readonly XNamespace Ns = "http://adis.mfcr.cz/rozhraniCRPDPH/";

        public static Reply Handle(string body)
        {
            var request = XDocument.Parse(body).Descendants(Ns + "StatusNespolehlivyPlatceRequest").SingleOrDefault();
            if (request == null)
                return Program.Fault("Ocekavan StatusNespolehlivyPlatceRequest");
            var statuses = Program.Records("adis.txt").ToDictionary(r => r[0], r => r[1]);
            var response = new XElement(Ns + "StatusNespolehlivyPlatceResponse",
                new XElement(Ns + "status",
                    new XAttribute("odpovedGenerovana", DateTime.Now.ToString("yyyy-MM-dd")),
                    new XAttribute("statusCode", "0"),
                    new XAttribute("statusText", "OK")));
            foreach (var dic in request.Elements(Ns + "dic"))
            {
                string status;
                // Each entry has only dic and nespolehlivyPlatce, while ADIS also reports the tax
                // office number and the published bank accounts.
                response.Add(new XElement(Ns + "statusPlatceDPH",
                    new XAttribute("dic", dic.Value.Trim()),
                    new XAttribute("nespolehlivyPlatce", statuses.TryGetValue(dic.Value.Trim(), out status) ? status : "NENALEZEN")));
            }
            return new Reply { Body = Program.Envelope(response) };
        }
    }
}
