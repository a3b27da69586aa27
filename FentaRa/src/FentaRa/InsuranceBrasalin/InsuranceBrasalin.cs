/*
 * Signs an XML message, posts it to a URL and stores the server's reply. Command-line options give
 * the input file, the target URL, an optional result path and an optional certificate identifier;
 * an empty identifier makes CertificateSelector open an interactive dialog instead. The content of
 * the root Komunikace element is serialized by MyExtensions.ToString and signed by
 * PKCS7SignatureCreator, and the resulting PEM text is appended as a Podpis child. The signed
 * document is written to messageToSend.xml, read back and sent through
 * MessageSender.postXMLDataNew. A Base64 Soubor element in the reply is decoded in place before
 * the reply is saved.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using FentaRa.InsuranceBrasalin.SigningClasses;
using FentaRa.InsuranceBrasalin.UtilityClasses;
using Fclp;

namespace FentaRa.InsuranceBrasalin
{
    public static class InsuranceBrasalin
    {
        /// <summary>
        /// Podepíše vstupní XML certifikátem a odešle ho na zadanou URL
        /// </summary>
        /// <param name="args"></param>
        public static void InsuranceBrasalinProcess(string[] args)
        {
            #region Pomocí FCLP doplnit parametry aplikace
            string InputFilePath = "";
            string ResultPath = "";
            string CertificateFriendlyName = "";
            string UrlToSend = "";

            // Parametry
            IFluentCommandLineParser p = new FluentCommandLineParser();

            // Both -i and -u are required; if either is missing, Parse reports errors and only the
            // error-report branch below runs.
            p.Setup<string>('i', "xmlInputPath")
                .Callback(record => InputFilePath = record)
                .Required();
            p.Setup<string>('u', "urlToSend")
                .Callback(record => UrlToSend = record)
                .Required();
            p.Setup<string>('o', "xmlOutputPath")
                .Callback(record => ResultPath = record);
            p.Setup<string>('c', "certSerialNumber")
            .Callback(record => CertificateFriendlyName = record);


            var result = p.Parse(args);

            #endregion

            if (!result.HasErrors)
            {

                #region Volba způsobu výběru certifikátu

                bool UseManualCertSelection;
                // A whitespace-only value counts as empty, so for example -c " " still opens the
                // manual selection dialog.
                if (CertificateFriendlyName.Trim().Length > 0)
                {
                    UseManualCertSelection = false;
                }
                else
                {
                    UseManualCertSelection = true;
                }


                #endregion

                #region Získání XML a úprava překódováním
                XmlDocument XmlToProcess = new XmlDocument();
                // Reading through a StreamReader means the text is decoded as IBM852 whatever the
                // XML declaration says; the declared encoding is used only for the later writes
                // and decodes.
                StreamReader _sr = new StreamReader(InputFilePath, Encoding.GetEncoding("ibm852"));
                XmlToProcess.Load(_sr);
                _sr.Close();


                // The input must begin with an XML declaration that names an encoding, because
                // every later Encoding.GetEncoding call in this method looks up that name.
                XmlDeclaration EncodingNode = XmlToProcess.ChildNodes.OfType<XmlDeclaration>().FirstOrDefault();
                XmlToProcess.Normalize();
                #endregion

                #region Získání XML dokumentu ve stringu + podpis certifikátem a vložení podpisu do XML

                XmlNode XmlToSignNode;
                // The path is relative to the document node, so this finds Komunikace only when it
                // is the root element.
                XmlToSignNode = XmlToProcess.SelectSingleNode("./Komunikace");

                // This is called as a static method because node.ToString() would bind to
                // Object.ToString rather than the extension. For
                // <Komunikace><A>1</A><B/></Komunikace> it yields <A>1</A><B/>.
                string xmlToSign = MyExtensions.ToString(XmlToSignNode);

                string signature = "";
                try
                {
                    signature = PKCS7SignatureCreator.GetSignatureString(xmlToSign.Trim(), Encoding.GetEncoding(EncodingNode.Encoding), CertificateSelector.GetCertificate(CertificateFriendlyName, UseManualCertSelection));
                }
                catch (Exception excp)
                {
                    throw excp;
                }



                //Vložení prvku Podpis na konec Komunikace
                XmlElement _podpisElement = XmlToSignNode.OwnerDocument.CreateElement("Podpis");
                // Podpis is appended after signing, so the signed text never includes the Podpis
                // element itself.
                _podpisElement.InnerText = signature;
                XmlToSignNode.AppendChild(_podpisElement);

                // Výstup v tomto bodě nelze formátovat. Formátování se projeví na validování ZP -> Pad na chybu neznámé komunikace
                StreamWriter messageStreamWriter = new StreamWriter(new FileStream("messageToSend.xml", FileMode.Create, FileAccess.Write), Encoding.GetEncoding(EncodingNode.Encoding));
                XmlTextWriter messageWriter = new XmlTextWriter(messageStreamWriter);
                // The indented copy is only a preview; the unindented messageToSend.xml is the
                // file that gets sent.
                XmlTextWriter previewWriter = new XmlTextWriter("messageToSend_nahled.xml", Encoding.GetEncoding(EncodingNode.Encoding));
                messageWriter.Formatting = Formatting.None;
                previewWriter.Formatting = Formatting.Indented;
                // This must be set before Save(messageStreamWriter). XmlDocument.Save(TextWriter)
                // indents when PreserveWhitespace is false.
                XmlToProcess.PreserveWhitespace = true;
                XmlToProcess.Save(messageStreamWriter); //Uložení do nového XML souboru pro kontrolu appendu
                XmlToProcess.Save(previewWriter); //Uložení do nového XML souboru pro kontrolu appendu
                messageWriter.Close();
                previewWriter.Close();

                messageStreamWriter.Close();


                #endregion

                #region Odeslání podepsaného XML na zadanou URL a zpracování odpovědi
                // The request body is the file's exact text, so it matches the bytes just written,
                // with no re-serialization in between.
                StreamReader messageReader = new StreamReader("messageToSend.xml", Encoding.GetEncoding(EncodingNode.Encoding));
                string _xmlToSend = messageReader.ReadToEnd();
                messageReader.Close();



                System.Threading.Tasks.Task<string> task = MessageSender.postXMLDataNew(UrlToSend, _xmlToSend, Encoding.GetEncoding(EncodingNode.Encoding));
                // Result blocks this thread until the POST completes, and a failed request
                // surfaces here wrapped in an AggregateException.
                string ResponseString = task.Result;


                XmlDocument ResponseXmlDocument = new XmlDocument();
                ResponseXmlDocument.LoadXml(ResponseString);
                // Soubor is searched for anywhere in the reply, and only the first match is used.
                // Its Base64 bytes are turned into text with the input's declared encoding and
                // written back as the element's text, which is escaped on save.
                if (ResponseXmlDocument.SelectSingleNode("//Soubor") != null)
                {
                    byte[] data = System.Convert.FromBase64String(ResponseXmlDocument.SelectSingleNode("//Soubor").InnerText);
                    string decodedString = Encoding.GetEncoding(EncodingNode.Encoding).GetString(data);
                    ResponseXmlDocument.SelectSingleNode("//Soubor").InnerText = decodedString;
                }

                // Without -o the reply is parsed but not kept anywhere.
                if (ResultPath.Length > 0)
                {
                    ResponseXmlDocument.Normalize();
                    ResponseXmlDocument.Save(ResultPath);
                }
                messageReader.Close();
                messageReader.Dispose();
                #endregion
            }
            else
            {

                // On option errors a codeResult document is written, but only if -o was given. It
                // holds the parser's error text, the local time and this assembly's version.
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

    /// <summary>
    /// Sealed StringWriterWithEncoding.
    /// </summary>
    public sealed class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding encoding;
        public StringWriterWithEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default. An XmlWriter over this writer puts the supplied
        /// encoding's name in the XML declaration instead.
        /// </summary>
        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }

    /// <summary>
    /// Defines new extensions.
    /// </summary>
    public static class MyExtensions
    {
        /// <summary>
        /// This writes only the node's children, not its own tags, and adds no indentation. The
        /// inner using block flushes the XmlTextWriter before the StringWriter's text is read.
        /// </summary>
        public static string ToString(this XmlNode node)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var xmlTextWriter = new XmlTextWriter(stringWriter))
                {
                    node.WriteContentTo(xmlTextWriter);
                }
                return stringWriter.ToString();
            }
        }
    }
}
