/*
 * Reads the -a option, runs the tool it names (SOAP, MAIL, CODE, INS, FTP, ZIP or CSSZ), and
 * writes an error report when something goes wrong. The report is fentaRaError.xml in the working
 * directory. Its fentaRaResult root holds result, exception, datetime, version and exceptionLog
 * elements. The log text comes from GlobalUtilityClass.ExceptionStringBuilder, so it includes
 * whatever a tool appended before failing. Arguments are parsed first and a tool is chosen only
 * after parsing succeeds.
 */
using System;
using Fclp;

namespace FentaRa
{
    /// <summary>
    /// Entry point. It reads only -a/--application and passes the whole argument list unchanged to
    /// the chosen tool, which parses its own options from it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main returns void, so the exit code is 0 unless an exception escapes. Callers learn the
        /// outcome only from fentaRaError.xml or the tool's own result file.
        /// </summary>
        static void Main(string[] args)
        {
            // Only the -a option is registered on this parser. Each tool receives the same args
            // array and parses its own options again.
            IFluentCommandLineParser p = new FluentCommandLineParser();
            // The callback assigns this only when -a is parsed. When parsing fails it stays empty
            // and is never read.
            string selectedApplication = "";

            // -a is required. If it is missing or fails to parse, the error XML is written instead
            // of running any tool.
            p.Setup<string>('a', "application")
                .Callback(record => selectedApplication = record)
                .Required();
            // Parse runs the callback before returning, so selectedApplication is set by the time
            // HasErrors is checked.
            var result = p.Parse(args);
            // HasErrors is true here when the required -a is absent.
            if (result.HasErrors)
            {
                // No tool has run at this point, so exceptionLog holds only text appended during
                // start-up.
                System.Xml.XmlDocument ResultXmlOutput = new System.Xml.XmlDocument();
                // exceptionLog holds whatever has been appended to the shared
                // ExceptionStringBuilder so far. It is empty if nothing appended to it.
                ResultXmlOutput.LoadXml("<fentaRaResult><result>Error</result>"
                                        + "<exception>Chybný parametr volby aplikace</exception>"
                                        + "<datetime>" + System.DateTime.Now.ToString() + "</datetime>"
                                        + "<version>" + GlobalClasses.GlobalUtilityClass.getRunningVersion()?.ToString() + "</version>"
                                        + "<exceptionLog>" + GlobalClasses.GlobalUtilityClass.ExceptionStringBuilder.ToString() + "</exceptionLog>"
                                        + "</fentaRaResult>");
                // With a null encoding, XmlTextWriter writes UTF-8 and omits the encoding
                // attribute. The file goes to the current working directory.
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter("fentaRaError.xml", null); writer.Formatting = System.Xml.Formatting.Indented;
                // Save writes the document through the indented writer. The file is created fresh
                // each time, replacing any earlier fentaRaError.xml.
                ResultXmlOutput.Save(writer);
                // Closing flushes the buffered XML to disk and releases the file.
                writer.Close();
            }
            else
            {
                // The match ignores case and surrounding spaces, so " zip " selects ZIP.
                if (selectedApplication.Trim().ToUpper() == "SOAP")
                {
                    // SOAP, MAIL and CODE are called without a catch here. An exception from them
                    // is not turned into fentaRaError.xml.
                    lorleto.LorleTo.LorleToProcess(args);
                }
                else if (selectedApplication.Trim().ToUpper() == "MAIL")
                {
                    // Any exception from this tool ends the process unhandled and writes no error
                    // file.
                    MailerService.MailBrasalin.MailBrasalinProcess(args);
                }
                else if (selectedApplication.Trim().ToUpper() == "CODE")
                {
                    QRBrasalin.QRBrasalin.QRBrasalinProcess(args);
                }
                else if (selectedApplication.Trim().ToUpper() == "INS")
                {
                    // Exceptions from this tool become fentaRaError.xml carrying the exception
                    // message. This is separate from the tool's own -o result file.
                    try
                    {
                        // The tool gets the full args, including -a, so its own parser must
                        // tolerate that option.
                        InsuranceBrasalin.InsuranceBrasalin.InsuranceBrasalinProcess(args);
                    }
                    catch (Exception excp)
                    {
                        System.Xml.XmlDocument ResultXmlOutput = new System.Xml.XmlDocument();
                        // SecurityElement.Escape turns markup characters into entities, for
                        // example "a<b & c" becomes "a&lt;b &amp; c". This lets LoadXml accept any
                        // message text. DateTime.Now.ToString() uses the current culture's format.
                        ResultXmlOutput.LoadXml("<fentaRaResult><result>Error</result>"
                                                + "<exception>" + System.Security.SecurityElement.Escape(excp.Message) + "</exception>"
                                                + "<datetime>" + System.DateTime.Now.ToString() + "</datetime>"
                                                + "<version>" + GlobalClasses.GlobalUtilityClass.getRunningVersion()?.ToString() + "</version>"
                                                + "<exceptionLog>" + System.Security.SecurityElement.Escape(GlobalClasses.GlobalUtilityClass.ExceptionStringBuilder.ToString()) + "</exceptionLog>"
                                                + "</fentaRaResult>");
                        // The same writer setup as the parse-error branch: UTF-8, indented, in the
                        // working directory.
                        System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter("fentaRaError.xml", null); writer.Formatting = System.Xml.Formatting.Indented;
                        ResultXmlOutput.Save(writer);
                        writer.Close();

                        // Nothing follows this if-chain in Main, so returning here has the same
                        // effect as falling through.
                        return;
                    }
                }
                else if (selectedApplication.Trim().ToUpper() == "FTP")
                {
                    // FTP, ZIP and CSSZ use the same catch pattern as INS. Only the exception's
                    // Message is kept; its type and stack are not written.
                    try
                    {
                        FTPBrasalin.FTPBrasalin.FTPBrasalinProcess(args);
                    }
                    catch (Exception excp)
                    {
                        System.Xml.XmlDocument ResultXmlOutput = new System.Xml.XmlDocument();
                        // If getRunningVersion returns null, the ?. operator yields null. String
                        // concatenation treats that as empty, giving an empty version element.
                        ResultXmlOutput.LoadXml("<fentaRaResult><result>Error</result>"
                                                + "<exception>" + System.Security.SecurityElement.Escape(excp.Message) + "</exception>"
                                                + "<datetime>" + System.DateTime.Now.ToString() + "</datetime>"
                                                + "<version>" + GlobalClasses.GlobalUtilityClass.getRunningVersion()?.ToString() + "</version>"
                                                + "<exceptionLog>" + System.Security.SecurityElement.Escape(GlobalClasses.GlobalUtilityClass.ExceptionStringBuilder.ToString()) + "</exceptionLog>"
                                                + "</fentaRaResult>");
                        System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter("fentaRaError.xml", null); writer.Formatting = System.Xml.Formatting.Indented;
                        ResultXmlOutput.Save(writer);
                        writer.Close();

                        return;
                    }
                }
                else if (selectedApplication.Trim().ToUpper() == "ZIP")
                {
                    // The value is only "ZIP" after Trim and ToUpper, so "zip" and " Zip " also
                    // reach this branch.
                    try
                    {
                        ZIPBrasalin.ZIPBrasalin.ZIPBrasalinProcess(args);
                    }
                    catch (Exception excp)
                    {
                        System.Xml.XmlDocument ResultXmlOutput = new System.Xml.XmlDocument();
                        ResultXmlOutput.LoadXml("<fentaRaResult><result>Error</result>"
                                                + "<exception>" + System.Security.SecurityElement.Escape(excp.Message) + "</exception>"
                                                + "<datetime>" + System.DateTime.Now.ToString() + "</datetime>"
                                                + "<version>" + GlobalClasses.GlobalUtilityClass.getRunningVersion()?.ToString() + "</version>"
                                                + "<exceptionLog>" + System.Security.SecurityElement.Escape(GlobalClasses.GlobalUtilityClass.ExceptionStringBuilder.ToString()) + "</exceptionLog>"
                                                + "</fentaRaResult>");
                        System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter("fentaRaError.xml", null); writer.Formatting = System.Xml.Formatting.Indented;
                        ResultXmlOutput.Save(writer);
                        writer.Close();

                        return;
                    }
                }
                else if (selectedApplication.Trim().ToUpper() == "CSSZ")
                {
                    try
                    {
                        // The CSSZ tool also gets the whole args array unchanged.
                        CSSZBrasalin.CSSZBrasalin.CSSZBrasalinProcess(args);
                    }
                    catch (Exception excp)
                    {
                        System.Xml.XmlDocument ResultXmlOutput = new System.Xml.XmlDocument();
                        ResultXmlOutput.LoadXml("<fentaRaResult><result>Error</result>"
                                                + "<exception>" + System.Security.SecurityElement.Escape(excp.Message) + "</exception>"
                                                + "<datetime>" + System.DateTime.Now.ToString() + "</datetime>"
                                                + "<version>" + GlobalClasses.GlobalUtilityClass.getRunningVersion()?.ToString() + "</version>"
                                                + "<exceptionLog>" + System.Security.SecurityElement.Escape(GlobalClasses.GlobalUtilityClass.ExceptionStringBuilder.ToString()) + "</exceptionLog>"
                                                + "</fentaRaResult>");
                        // Each error branch writes to the same file name, so only the latest
                        // failure's report remains.
                        System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter("fentaRaError.xml", null); writer.Formatting = System.Xml.Formatting.Indented;
                        ResultXmlOutput.Save(writer);
                        writer.Close();

                        return;
                    }
                }
                else
                {
                    // An unknown application name gets the same error text as a parse failure of
                    // -a.
                    System.Xml.XmlDocument ResultXmlOutput = new System.Xml.XmlDocument();
                    // This branch uses a fixed exception text and, like the parse-error branch,
                    // inserts the log without escaping.
                    ResultXmlOutput.LoadXml("<fentaRaResult><result>Error</result>"
                                            + "<exception>Chybný parametr volby aplikace</exception>"
                                            + "<datetime>" + System.DateTime.Now.ToString() + "</datetime>"
                                            + "<version>" + GlobalClasses.GlobalUtilityClass.getRunningVersion()?.ToString() + "</version>"
                                            + "<exceptionLog>" + GlobalClasses.GlobalUtilityClass.ExceptionStringBuilder.ToString() + "</exceptionLog>"
                                            + "</fentaRaResult>");
                    System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter("fentaRaError.xml", null); writer.Formatting = System.Xml.Formatting.Indented;
                    ResultXmlOutput.Save(writer);
                    // In this branch no tool was started, so the error file is the only output of
                    // the run.
                    writer.Close();
                }
            }
        }




    }

}
