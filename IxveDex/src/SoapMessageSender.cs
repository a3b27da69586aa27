/*
 * Posts an XML document from a file as a SOAP request over HTTPS and returns the server's raw
 * reply text. The input file's root element is wrapped in a SoapMessage with the given
 * certificate, and the resulting envelope is saved to the output path. That saved file is then
 * read back as the request body, so the file on disk is exactly what gets posted. Failures while
 * sending or reading are rethrown as plain exceptions that carry only the original message text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using IxveDex.UtilityClasses;

namespace IxveDex
{
 
  public static class SoapMessageSender
    {
        public static string  SendEETSoapMessage(string TrzbaXMLPath,string OutputXMLPath,string ServiceUrl,X509Certificate2 certificateToSign , bool manualCertificateSelection = false)
        {
            Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Povoluji SSL komunikaci v operačním systému");
            // These ServicePointManager settings are process-wide, so they also govern every later
            // HttpWebRequest in the process; the callback accepts a server certificate only when
            // no SSL policy error was reported.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };

            Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Natažení xml dokumentu s tržbou");
            XmlDocument document = new XmlDocument();
            document.Load(TrzbaXMLPath);


            Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Vytvoření SoapMessage objektu, natažení tržby do obálky a podepsání zprávy");
            SoapMessage soapmessage = new SoapMessage
            {
                Certificate = certificateToSign,
                Body = document.DocumentElement
            };
            var message = soapmessage.GetXml(true);
            // This save must happen before sending, because the request body below is read from
            // this same path rather than taken from message.
            message.Save(OutputXMLPath);
            Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Soap obálka byla v pořádku vytvořena");

            WebResponse response;
            try
            {
                Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Zaslání celé SOAP obálky zabezpečeně na adresu: "+ServiceUrl);
                var requestString = File.ReadAllText(OutputXMLPath, Encoding.UTF8);
                var request = (HttpWebRequest)WebRequest.Create(ServiceUrl);
                // The SOAPAction value keeps literal double quotes around the URI, which is the
                // quoted form the SOAP 1.1 header uses.
                request.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
                request.ContentType = "text/xml; charset=\"utf-8\"";
                request.Accept = "text/xml";
                request.Method = "POST";

                // Disposing the writer flushes the body into the request stream before GetResponse
                // runs; a StreamWriter with no explicit encoding writes UTF-8 without a byte order
                // mark, matching the declared charset.
                using (Stream stream = request.GetRequestStream())
                using (var streamWriter = new StreamWriter(stream))
                    streamWriter.Write(requestString);

                Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Vyžádání odpovědi od serveru");
                // GetResponse throws WebException on HTTP error statuses, so such replies land in
                // the catch below instead of being returned.
                response = request.GetResponse();
            }
            catch (Exception e)
            {
                throw new Exception("Zaslání zprávy selhalo:" + e.Message);
            }

            string responsestring;
            try
            {
                Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Čtení opovědi ze serveru");
                // The reply is decoded with StreamReader's default UTF-8 handling, whatever
                // charset the response headers state.
                using (response)
                    responsestring = new StreamReader(response.GetResponseStream()).ReadToEnd();

            }
            catch (Exception e)
            {
                throw new Exception("Příjem odpovědi selhal:" + e.Message);
            }

            Logger.LogMessage("SoapMessageSender.SendEETSoapMessage", "Vše proběhlo v pořádku, vracím odpověď rodičovské třídě");
            return responsestring;
        }

    }

}
