// Stand-in for the ISIR web service of the Czech insolvency register (getIsirWsCuzkData). The
// proceedings come from isir.txt.
namespace WebServices
{
    using System.Linq;
    using System.Xml.Linq;

    static class Isir
    {
        static readonly XNamespace Ns = "http://isirws.cca.cz/types/";
        static readonly string[] Columns = { "ic", "rc", "nazevOsoby", "bcVec", "rocnik", "druhStavRizeni" };

        public static Reply Handle(string body)
        {
            var request = XDocument.Parse(body).Descendants().SingleOrDefault(e => e.Name.LocalName == "getIsirWsCuzkDataRequest");
            if (request == null)
                return Program.Fault("Ocekavan getIsirWsCuzkDataRequest");
            var asked = request.Elements().Where(e => e.Value.Trim().Length > 0 && Columns.Take(3).Contains(e.Name.LocalName)).ToList();
            var found = Program.Records("isir.txt")
                .Where(r => asked.Count > 0 && asked.All(e => r[System.Array.IndexOf(Columns, e.Name.LocalName)] == e.Value.Trim()))
                .ToList();
            var response = new XElement(Ns + "getIsirWsCuzkDataResponse", new XAttribute(XNamespace.Xmlns + "ns2", Ns));
            foreach (var record in found)
                response.Add(new XElement("data", Columns.Select((c, i) => new XElement(c, record[i])).Where(e => e.Value.Length > 0)));
            response.Add(found.Count > 0
                ? new XElement("stav", new XElement("pocetVysledku", found.Count), new XElement("relevanceVysledku", 1))
                : new XElement("stav", new XElement("pocetVysledku", 0), new XElement("kodChyby", "WS2"), new XElement("textChyby", "Nebyla nalezena žádná data")));
            return new Reply { Body = Program.Envelope(response) };
        }
    }
}
