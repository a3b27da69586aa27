/*
 * Turns a text file of name=value lines into an EET v3 Trzba message and saves it as XML. Each
 * line is split once. prvni_zaslani is kept for the header, and all other pairs become Data
 * attributes in file order. Six of those values go to SecurityCodesGenerator.GeneratePKP with the
 * certificate, and the BKP is then derived from that PKP. An optional control PKP must match the
 * computed one before the message is built. All of this runs in the constructor, and the read-only
 * properties then expose the codes, the message id and the flags for later use.
 */
namespace IxveDex.EETCodes
{
    using IxveDex.UtilityClasses;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Linq;

    /// <summary>
    /// Builds the EET v3 Trzba message from the input file (one name=value line per EET attribute)
    /// with its PKP and BKP codes, and writes it to the output file.
    /// </summary>
    public class EETMessageGenerator
    {
        /// <summary>
        /// Only elements get this namespace; every attribute, including those named by the input
        /// file, is created without one.
        /// </summary>
        private static readonly XNamespace Eet = "http://fs.mfcr.cz/eet/schema/v3";

        public string CreatedXMLFilePath { get; private set; }
        public string pkp { get; private set; }
        public string bkp { get; private set; }
        public string uuid_zpravy { get; private set; }
        /// <summary>
        /// Kept when the input has no prvni_zaslani line; a line that has one replaces it,
        /// lower-cased.
        /// </summary>
        public string prvni_zaslani { get; private set; } = "true";
        public string test { get; private set; }
        public string pkp_from_brasalin { get; private set; }

        /// <summary>
        /// prvni_zaslani goes to the header; every other name becomes an attribute of Data, in the
        /// order of the file. A controlPKP that differs from the computed PKP stops the run before
        /// anything is written.
        /// </summary>
        public EETMessageGenerator(string inputParametersFile, X509Certificate2 certificate, string outputXmlFile, string controlPKP, string myPKP, bool test)
        {
            Logger.LogMessage("EETMessageGenerator", "Čtení vstupního souboru: " + inputParametersFile);
            var data = new List<KeyValuePair<string, string>>();
            foreach (string line in File.ReadAllLines(inputParametersFile))
            {
                // Splitting at the first '=' keeps any later '=' in the value, so "a = b=c" gives
                // name "a" and value "b=c". Lines with no '=' at all, such as blank ones, are
                // skipped.
                int separator = line.IndexOf('=');
                if (separator < 0)
                {
                    continue;
                }
                string name = line.Substring(0, separator).Trim();
                string value = line.Substring(separator + 1).Trim();
                if (name == "prvni_zaslani")
                {
                    prvni_zaslani = value.ToLower();
                }
                else
                {
                    // A list rather than a dictionary, so the Data attributes come out in the
                    // order of the file.
                    data.Add(new KeyValuePair<string, string>(name, value));
                }
            }
            // This lookup only feeds the PKP inputs. A name that occurs twice makes ToDictionary
            // throw here, before any code is computed or any file is written.
            var values = data.ToDictionary(p => p.Key, p => p.Value);

            Logger.LogMessage("EETMessageGenerator", "Generování PKP a BKP");
            // Each of the six names must be present, or the indexer throws KeyNotFoundException.
            // The values are passed exactly as trimmed from the file, with no reformatting.
            pkp = SecurityCodesGenerator.GeneratePKP(values["dic_popl"], values["id_provoz"], values["id_pokl"], values["porad_cis"], values["dat_trzby"], values["celk_trzba"], certificate);
            bkp = SecurityCodesGenerator.GenerateBKP(pkp);
            // An empty controlPKP turns the check off. It must not be null, since its Length is
            // read.
            if (controlPKP.Length > 0 && controlPKP != pkp)
            {
                throw new Exception("Kontrolní PKP [" + controlPKP + "] neodpovídá vygenerovanému PKP [" + pkp + "]");
            }
            // Stored as given and never compared with the computed PKP.
            pkp_from_brasalin = myPKP;
            // A new GUID on each run, so every generated message has its own uuid_zpravy.
            uuid_zpravy = Guid.NewGuid().ToString();
            this.test = test ? "true" : "false";

            // dat_odesl is the local time ending in its UTC offset, such as +01:00. The pkp and
            // bkp elements carry the codes as text, with fixed digest, cipher and encoding labels.
            new XDocument(new XElement(Eet + "Trzba",
                new XElement(Eet + "Hlavicka",
                    new XAttribute("uuid_zpravy", uuid_zpravy),
                    new XAttribute("dat_odesl", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture)),
                    new XAttribute("prvni_zaslani", prvni_zaslani),
                    new XAttribute("overeni", this.test)),
                new XElement(Eet + "Data", data.Select(p => new XAttribute(p.Key, p.Value))),
                new XElement(Eet + "KontrolniKody",
                    new XElement(Eet + "pkp", new XAttribute("digest", "SHA256"), new XAttribute("cipher", "RSA2048"), new XAttribute("encoding", "base64"), pkp),
                    new XElement(Eet + "bkp", new XAttribute("digest", "SHA1"), new XAttribute("encoding", "base16"), bkp))))
                .Save(outputXmlFile);
            CreatedXMLFilePath = outputXmlFile;
            Logger.LogMessage("EETMessageGenerator", "Zpráva uložena do: " + outputXmlFile);
        }
    }
}
