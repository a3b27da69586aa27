/*
 * Runs one SOAP query chosen by command-line parameters and saves the server's reply to a file.
 * ParamsParser turns the arguments into a dictionary that sets the service type (stype), output
 * path (opath), endpoint URL (destination), request file (ipath), tax ID (dic) and logging (log).
 * For the ISIR service a SoapReaderISIR sends a prepared request file; for any other service a
 * SoapReaderADIS sends either a request file or an envelope built around the tax ID. Both readers
 * append their progress to one shared StringBuilder, which goes to log.txt only when logging is
 * on, also when the run fails.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace lorleto
{
    class Program
    {
        static void Main(string[] args)
        {
            bool isLogON = false;
            

            Dictionary<string, string> paramDictionary;
            string inputPath = "input.xml";
            // Stays true only while neither ipath nor a usable dic was given, and then selects the
            // branch below that sends a request only if inputPath names an existing file.
            bool inputInserted = true;
            string outputPath = "output.xml";
            string DIC = "";
            string destination = "https://adisrws.mfcr.cz/adistc/axis2/services/rozhraniCRPDPH.rozhraniCRPDPHSOAP";            
            string service = "";
            string isirDestination = null;

            StringBuilder log = new StringBuilder();
            // Default reader in tax-ID mode with its messages hidden, so it opens no file and logs
            // nothing; the ipath or dic branches below replace it.
            SoapReaderADIS reader = new SoapReaderADIS("0000000000", destination, true, log, true);
            SoapReaderISIR isirReader;

            if (args.Length > 0)
            {
                paramDictionary = ParamsParser.getParamsDictionary(args);

                if (paramDictionary.ContainsKey("log"))
                {
                    // Only the exact text 1 turns logging on; any other value leaves it off.
                    if (paramDictionary["log"] == "1")
                    {
                        isLogON = true;
                        log.AppendLine("Log ON");
                    }
                }

                // stype is read before ipath and dic because both of those branches test the
                // service type.
                if (paramDictionary.ContainsKey("stype"))
                {
                    service = paramDictionary["stype"];
                    log.AppendLine("Nalezen typ služby: " + service);
                }

                if (paramDictionary.ContainsKey("opath"))
                {
                    outputPath = paramDictionary["opath"];
                    log.AppendLine("Nalezen parametr opath");
                }

                // destination is read before ipath and dic, so the readers built below use the
                // overridden URL. isirDestination stays null without this parameter, which lets
                // SoapReaderISIR keep its built-in URL.
                if (paramDictionary.ContainsKey("destination"))
                {
                    destination = paramDictionary["destination"];
                    isirDestination = destination;
                    log.AppendLine("Nalezena zmena URL");
                }

                if (paramDictionary.ContainsKey("ipath"))
                {
                    inputInserted = false;
                    inputPath = paramDictionary["ipath"];
                    log.AppendLine("Nalezen paramertr ipath: " + inputPath);

                    // For ISIR no reader is built here; the try block below creates the ISIR
                    // reader from inputPath.
                    if (service.ToUpper() == "ISIR")
                    {
                    }
                    else
                    {
                        // This constructor opens the request file outside the try block, so a
                        // missing ipath file is not caught by the handler below, even with logging
                        // on.
                        reader = new SoapReaderADIS(inputPath, destination, false, log);
                    }                    
                }
                else
                {
                    // dic is ignored when ipath is present or when the service is ISIR.
                    if (paramDictionary.ContainsKey("dic") && service.ToUpper() != "ISIR")
                    {
                        inputInserted = false;
                        DIC = paramDictionary["dic"];
                        log.AppendLine("Nalezen parametr DIC: " + DIC);
                        reader = new SoapReaderADIS(DIC, destination, true, log);
                    }                    
                }                
            }
            try
            {
                // ToUpper makes the service match case-insensitive, so stype isir or Isir also
                // selects ISIR.
                if (service.ToUpper() != "ISIR")
                {
                    if (inputInserted)
                    {
                        // When the file is missing, nothing is sent and no output is written.
                        // Without the log parameter, the run then ends silently.
                        if (File.Exists(inputPath)) reader.saveResponse(outputPath, log);
                        

                        if (isLogON)
                        {
                            // log.txt is created in the working directory and any earlier log is
                            // overwritten.
                            StreamWriter logfile = new StreamWriter("log.txt");

                            logfile.Write(log.ToString());
                            logfile.Close();
                            logfile.Dispose();
                        }
                    }
                    else
                    {
                        reader.saveResponse(outputPath, log);

                        if (isLogON)
                        {
                            StreamWriter logfile = new StreamWriter("log.txt");

                            logfile.Write(log.ToString());
                            logfile.Close();
                            logfile.Dispose();
                        }
                    }
                }
                else
                {
                    // Without ipath, inputPath is still the default input.xml, so that file must
                    // exist.
                    isirReader = new SoapReaderISIR(inputPath, log, isirDestination);

                    isirReader.saveResponse(outputPath, log);

                    if (isLogON)
                    {
                        StreamWriter logfile = new StreamWriter("log.txt");

                        logfile.Write(log.ToString());
                        logfile.Close();
                        logfile.Dispose();
                    }
                }                
            }
            catch(Exception ex)
            {
                // With logging on, the exception is written to log.txt and the program ends
                // normally. Without it, throw rethrows the same exception with its original stack
                // trace.
                if (isLogON)
                {
                    StreamWriter logfile = new StreamWriter("log.txt");

                    logfile.Write(log.ToString());
                    logfile.WriteLine("Chyba programu");
                    logfile.WriteLine(ex.Message);
                    logfile.Close();
                    logfile.Dispose();
                }
                else
                {
                    throw;
                }
            }            
        }
    }    
}
