namespace IxveDex.UtilityClasses
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    public static class UtilityClass
    {
        /// <summary>
        /// Získání programové verze pro informační hlášku.
        /// </summary>
        public static Version getRunningVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Appends the text as a run in the named colour (Black, LimeGreen, Red, Orange) to the
        /// last paragraph of the box.
        /// </summary>
        public static void AppendText(RichTextBox box, string text, string colourName)
        {
            Paragraph paragraph = (Paragraph)box.Document.Blocks.LastBlock;
            paragraph.Inlines.Add(new Run(text) { Foreground = (Brush)new BrushConverter().ConvertFromString(colourName) });
            box.ScrollToEnd();
        }

        /// <summary>
        /// Turns BitConverter's "AB-CD-..." of the 20-byte SHA-1 into EET's BKP form: 40 upper-case
        /// hex digits in five groups of eight joined by '-'.
        /// </summary>
        public static string EETFormatDashesInHexString(string hex)
        {
            string digits = hex.Replace("-", "").ToUpper();
            string[] groups = new string[digits.Length / 8];
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i] = digits.Substring(i * 8, 8);
            }
            return string.Join("-", groups);
        }

        /// <summary>
        /// Overwrites the file with one name=value line for each parameter of the answer.
        /// </summary>
        public static void SaveParametersToFile(string file, string pkp_from_brasalin, string uuid_zpravy, string chyba, string kod, string chyba_text, string fik, string bkp, string dat_prij, string varovani, string pkp, int pocet_pokusu)
        {
            File.WriteAllLines(file, new[]
            {
                "pkp_from_brasalin=" + pkp_from_brasalin,
                "uuid_zpravy=" + uuid_zpravy,
                "chyba=" + chyba,
                "kod=" + kod,
                "chyba_text=" + chyba_text,
                "fik=" + fik,
                "bkp=" + bkp,
                "dat_prij=" + dat_prij,
                "varovani=" + varovani,
                "pkp=" + pkp,
                "pocet_pokusu=" + pocet_pokusu,
            });
        }

        /// <summary>
        /// Appends one line of the fields joined by ';' to the file.
        /// </summary>
        public static void AppendToCSV(string file, string pkp_from_brasalin, string bkp, string fik, string dat_prij, string text, string pkp)
        {
            File.AppendAllText(file, string.Join(";", pkp_from_brasalin, bkp, fik, dat_prij, text, pkp) + Environment.NewLine);
        }
    }
}
