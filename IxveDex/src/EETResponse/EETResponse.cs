/*
 * Keeps the EET service's answer: the raw text is written to a file, then the Odpoved element is
 * found by local name. Its Hlavicka, Potvrzeni, Chyba and Varovani children are read into string
 * properties, each left empty when missing. A rejection fills kod and chyba_text and sets Chyba to
 * "1", while an acceptance fills fik. The two output methods pass these values, together with the
 * caller's PKP, BKP and test flag, to UtilityClass for the key=value file and the CSV line.
 */
namespace IxveDex.EETResponse
{
    using IxveDex.UtilityClasses;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The EET service's answer (Odpoved): saved as it came, and read into its values.
    /// </summary>
    public class EETResponse
    {
        public string uuid_zpravy { get; private set; } = "";
        public string bkp { get; private set; } = "";
        public string dat_prij { get; private set; } = "";
        public string fik { get; private set; } = "";
        public string test { get; private set; } = "";
        /// <summary>"1" when the answer carries Chyba, else "0".</summary>
        public string Chyba { get; private set; } = "0";
        public string kod { get; private set; } = "";
        public string chyba_text { get; private set; } = "";
        public string varovani { get; private set; } = "";
        /// <summary>
        /// Not read from the answer: this is the caller's PKP, which the output methods write next
        /// to the answer's values.
        /// </summary>
        public string pkp { get; private set; }

        public EETResponse(string response, string outputXmlFile, string pkp)
        {
            Logger.LogMessage("EETResponse", "Ukládám odpověď do: " + outputXmlFile);
            // Written before parsing, so the answer is on disk even when it is not valid XML or
            // lacks Odpoved.
            File.WriteAllText(outputXmlFile, response);
            this.pkp = pkp;

            // Matched by local name anywhere in the tree, so the SOAP envelope and the eet prefix
            // do not matter. Single throws when there is no Odpoved or more than one.
            XElement odpoved = XDocument.Parse(response).Descendants().Single(e => e.Name.LocalName == "Odpoved");
            XElement hlavicka = Child(odpoved, "Hlavicka");
            if (hlavicka != null)
            {
                uuid_zpravy = (string)hlavicka.Attribute("uuid_zpravy") ?? "";
                bkp = (string)hlavicka.Attribute("bkp") ?? "";
                // A rejected message carries dat_odmit instead of dat_prij, so in that case
                // dat_prij holds the rejection time.
                dat_prij = (string)hlavicka.Attribute("dat_prij") ?? (string)hlavicka.Attribute("dat_odmit") ?? "";
            }
            XElement potvrzeni = Child(odpoved, "Potvrzeni");
            if (potvrzeni != null)
            {
                fik = (string)potvrzeni.Attribute("fik") ?? "";
                test = (string)potvrzeni.Attribute("test") ?? "";
            }
            XElement chyba = Child(odpoved, "Chyba");
            if (chyba != null)
            {
                Chyba = "1";
                kod = (string)chyba.Attribute("kod") ?? "";
                // When both Potvrzeni and Chyba are present, the test value from Chyba wins.
                test = (string)chyba.Attribute("test") ?? "";
                chyba_text = chyba.Value;
            }
            // Several Varovani texts are joined with spaces; with none, varovani becomes the empty
            // string.
            varovani = string.Join(" ", odpoved.Elements().Where(e => e.Name.LocalName == "Varovani").Select(e => e.Value));
        }

        private static XElement Child(XElement parent, string localName)
        {
            // Looks only at direct children, ignores the namespace and takes the first match;
            // gives null when there is none.
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        public void SaveParametersToFile(string file, string pkp_from_brasalin, string bkp)
        {
            // The bkp written here is the argument, which hides the property read from the answer.
            // pocet_pokusu is always 1 here.
            UtilityClass.SaveParametersToFile(file, pkp_from_brasalin, uuid_zpravy, Chyba, kod, chyba_text, fik, bkp, dat_prij, varovani, pkp, 1);
        }

        /// <summary>
        /// The text column holds chyba_text, with "TEST " before it when test is "true".
        /// </summary>
        public void AppendToCSV(string file, string pkp_from_brasalin, string bkp, string test)
        {
            UtilityClass.AppendToCSV(file, pkp_from_brasalin, bkp, fik, dat_prij, (test == "true" ? "TEST " : "") + chyba_text, pkp);
        }
    }
}
