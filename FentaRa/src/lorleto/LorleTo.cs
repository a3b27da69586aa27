/*
 * Sends a SOAP request to one of two services and saves the reply, steered by command-line
 * options. LorleToProcess stores the options in static fields, then decides what to send. It can
 * send a request file given with -i, a request built from a -d value, or, with neither, use a
 * default reader that sends only when input.xml exists. The chosen SoapReaderADIS or
 * SoapReaderISIR writes the response to -o or output.xml. The StringBuilder sb collects progress
 * lines from every step, and they go to log.txt when logging is on.
 */
namespace lorleto
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using Fclp;

    /// <summary>
    /// Aplikace pro dotazovani SOAP sluzeb ADIS a ISIR
    /// </summary>
    public static class LorleTo
    {
        /// <summary>
        /// These fields are static, so a value set by one call stays for a later call in the same
        /// process unless the same option is given again.
        /// </summary>
        private static string argStype = "";
        private static string argOpath = "";
        private static string argDestination = "";
        private static string argIpath = "";
        private static string argDic = "";

        /// <summary>
        /// Hlavni funkce pro SOAP
        /// </summary>
        /// <param name="args">Argumenty prikazove radky</param>
        public static void LorleToProcess(string[] args)
        {
            // init params;
            bool log = false;
            string inputString = "input.xml";
            bool insertedXMLFile = true;
            string url_path = "https://adisrws.mfcr.cz/adistc/axis2/services/rozhraniCRPDPH.rozhraniCRPDPHSOAP";
            string serviceType = "";
            // sb is passed to the readers, which append their own progress lines to it.
            StringBuilder sb = new StringBuilder();
            // This default reader is built before the options are read, so it uses the default
            // URL. It is replaced only when -i or -d applies below.
            SoapReaderADIS sr = new SoapReaderADIS("0000000000", url_path, true, sb, true);
            SoapReaderISIR isirSR;
            string outPath = "output.xml";

            //Fluent Command Line Parser
            var parser = new FluentCommandLineParser();
            parser.Setup<string>('i', "xmlInputPath").Callback(record => argIpath = record);
            parser.Setup<string>('o', "xmlOutputPath").Callback(record => argOpath = record);
            // "true" in any case or "1" turns the log on; any other text leaves it off.
            parser.Setup<string>('l', "log").Callback(record => { log = record.Trim() == "1" || record.Trim().ToLower() == "true"; });
            parser.Setup<string>('s', "sType").Callback(record => argStype = record);
            parser.Setup<string>('u', "destination").Callback(record => argDestination = record);
            parser.Setup<string>('d', "dic").Callback(record => argDic = record);

            var result = parser.Parse(args);

            // With no arguments at all, every option block is skipped and the defaults apply.
            if (args.Length > 0)
            {
                if (log == true)
                {
                    sb.AppendLine("Log ON");
                }

                if (argStype.Length > 0)
                {
                    serviceType = argStype.Trim();
                    sb.AppendLine("Nalezen typ služby: " + serviceType);
                }

                if (argOpath.Length > 0)
                {
                    outPath = argOpath;
                    sb.AppendLine("Nalezen parametr opath");
                }

                if (argDestination.Length > 0)
                {
                    url_path = argDestination;
                    sb.AppendLine("Nalezena zmena URL");
                }

                if (argIpath.Length > 0)
                {
                    insertedXMLFile = false;
                    inputString = argIpath;
                    sb.AppendLine("Nalezen paramertr ipath: " + inputString);

                    // For ISIR nothing is built here; inputString alone carries the path to the
                    // SoapReaderISIR created later.
                    if (serviceType.ToUpper().Trim() == "ISIR")
                    {
                        
                    }
                    else
                    {
                        // The reader opens the file in its constructor, which runs before the try
                        // block. A missing file therefore throws to the caller even with logging
                        // on, and no log.txt is written.
                        sr = new SoapReaderADIS(inputString, url_path, false, sb);
                    }
                }
                else if (argDic.Length > 0 && serviceType.ToUpper().Trim() != "ISIR")
                {
                    // -d counts only when -i is absent and the service is not ISIR.
                    insertedXMLFile = false;
                    sb.AppendLine("Nalezen parametr DIC: " + argDic);
                    sr = new SoapReaderADIS(argDic, url_path, true, sb);
                }
            }

            try
            {

                // The service type is matched after trimming and upper-casing, so " isir " also
                // selects the ISIR branch.
                if (serviceType.ToUpper().Trim() != "ISIR")
                {
                    if (insertedXMLFile == true)
                    {
                        // insertedXMLFile stays true unless -i or -d was given. In that case the
                        // request is sent only if input.xml exists in the working directory.
                        if (File.Exists(inputString))
                            sr.saveResponse(outPath, sb);

                        if (log == true)
                        {
                            // log.txt sits next to the executing assembly and is overwritten on
                            // each run, since this StreamWriter constructor truncates an existing
                            // file.
                            StreamWriter sw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\log.txt");
                            sw.Write(sb.ToString());
                            sw.Close();
                            sw.Dispose();
                        }
                    }
                    else
                    {
                        sr.saveResponse(outPath, sb);

                        if (log == true)
                        {
                            StreamWriter sw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\log.txt");
                            sw.Write(sb.ToString());
                            sw.Close();
                            sw.Dispose();
                        }
                    }
                }
                else
                {
                    // The ISIR reader gets the -u address only when one was given; null keeps its
                    // built-in address.
                    isirSR = new SoapReaderISIR(inputString, sb, argDestination.Length > 0 ? argDestination : null);
                    isirSR.saveResponse(outPath, sb);

                    if (log == true)
                    {
                        StreamWriter sw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\log.txt");
                        sw.Write(sb.ToString());
                        sw.Close();
                        sw.Dispose();
                    }
                }

            }   
            catch(Exception e)
            {
                // Errors are recorded in the log when logging is on, and thrown on otherwise.
                if (log == true)
                {
                    StreamWriter sw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\log.txt");
                    sw.Write(sb.ToString());
                    sw.WriteLine("Chyba programu");
                    sw.WriteLine(e.Message);
                    sw.Close();
                    sw.Dispose();
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
