/*
 * Zips a folder into an archive, optionally password-protected, using settings read from an XML
 * config file. The -i option names that config, whose ZIPConfig elements supply the folder, the
 * target archive path and the password. The optional -o option names a file that receives a small
 * codeResult XML report. On option errors no archive is made and only the error report is written.
 */
using System;
using Ionic.Zip;
using System.Xml.Linq;
using Fclp;
using System.IO;
using System.Xml;
using MailerService.UtilityClasses;

namespace FentaRa.ZIPBrasalin
{
    public static class ZIPBrasalin
    {
        public static void ZIPBrasalinProcess(string[] args)
        {

            // Vstupní parametry a proměnné

            string InputFilePath = "";
            string ResultPath = "";

            string fullPathToFolder = "";
            string zipFilePath = "";
            string zipFilePassword = "";




            // Parametry
            IFluentCommandLineParser p = new FluentCommandLineParser();

            // This option is required; a missing -i sends control to the error branch.
            p.Setup<string>('i', "xmlInputPath")
                .Callback(record => InputFilePath = record)
                .Required();

            p.Setup<string>('o', "xmlOutputPath")
                .Callback(record => ResultPath = record);


            var result = p.Parse(args);

            if (!result.HasErrors)
            {
                //Zpracování vstupního XML

                XDocument ZIPConfig = XDocument.Load(InputFilePath.Trim());

                // Every ZIPConfig element and all of its descendants at any depth are scanned, so
                // a later matching element overwrites an earlier value. Names match only when they
                // have no namespace.
                foreach (XElement MessageProcessingValue in ZIPConfig.Descendants("ZIPConfig"))
                {
                    foreach (XElement MessageProcessingProperty in MessageProcessingValue.Descendants())
                    {
                        if (MessageProcessingProperty.Name == @"FolderPathToZIP") fullPathToFolder = MessageProcessingProperty.Value;
                        if (MessageProcessingProperty.Name == @"OutputZIPFilePath") zipFilePath = MessageProcessingProperty.Value;
                        if (MessageProcessingProperty.Name == @"Password") zipFilePassword = MessageProcessingProperty.Value;

                    }
                }

                using (ZipFile zip = new ZipFile())
                {
                    // An empty Password element, or none at all, leaves the archive unencrypted.
                    if (zipFilePassword.Length>0) zip.Password = zipFilePassword;

                    // The folder's contents are added at the archive root.
                    zip.AddDirectory(fullPathToFolder);


                    zip.Save(zipFilePath);
                }





                //Zápis výsledku
                if (ResultPath.Length > 0)
                {
                    // The report is written as a raw string. The archive path is escaped with
                    // SecurityElement.Escape, so characters such as & or < keep the XML
                    // well-formed.
                    StreamWriter writer = new StreamWriter(ResultPath);
                    writer.WriteLine("<codeResult>"
                        + "<result>" + System.Security.SecurityElement.Escape(zipFilePath) + "</result >"
                        + "<datetime>" + DateTime.Now.ToString() + "</datetime>"
                + "<version> " + UtilityClass.getRunningVersion()?.ToString() + " </version>"
                        + "</codeResult> "
                        );
                    writer.Close();
                    writer.Dispose();
                }


            }
            else
            {

                // This mirrors the signing flow's error report; without -o, an option error leaves
                // no output at all.
                if (ResultPath.Length > 0)
                {
                    XmlDocument ResultXmlOutput = new XmlDocument();
                    ResultXmlOutput.LoadXml("<codeResult>"
                        + "<result>Error</result>"
                        + "<exception>" + result.ErrorText + "</exception> "
                        + "<datetime>" + DateTime.Now.ToString() + "</datetime>"
                + "<version>" + UtilityClass.getRunningVersion()?.ToString() + "</version>"
                        + "</codeResult>");
                    // A null encoding makes XmlTextWriter write UTF-8.
                    XmlTextWriter writer = new XmlTextWriter(ResultPath, null); writer.Formatting = Formatting.Indented;
                    ResultXmlOutput.Save(writer);
                    writer.Close();
                }
                else
                {

                }


                

            }

        }
    }
}
