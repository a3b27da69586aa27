/*
 * Posts one SOAP request over HTTP to a configured address and writes the raw response text to a
 * file. The constructor fixes the mode: it either opens a request file at once, or stores a value
 * that saveResponse later wraps in a small envelope. saveResponse sends the request as a POST,
 * reads the whole reply and saves it. It appends a line to the shared StringBuilder before each
 * step, so the last line shows how far a failed call got.
 */
namespace lorleto
{
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Trida pro pristup do ADIS SOAP sluzby
    /// </summary>
    public class SoapReaderADIS
    {
        private string url;
        /// <summary>
        /// Opened by the constructor in file mode and closed by saveResponse, so a reader in file
        /// mode can send only once. A second saveResponse call reads a closed stream and throws.
        /// </summary>
        private FileStream input;
        /// <summary>
        /// True when the constructor got a value to embed rather than a file path; it selects the
        /// branch taken in saveResponse.
        /// </summary>
        private bool insertedDIC;
        private string DIC;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="id">file path or DIC</param>
        /// <param name="url">url pro praci se sluzbou</param>
        /// <param name="dic">flag, zdali je vkladano DIC nebo filepath k souboru</param>
        /// <param name="sb">StringBuilder pro logovani</param> 
        public SoapReaderADIS(string id, string url, bool dic, StringBuilder sb, bool hideMessage = false)
        {
            if (!dic)
            {
                // hideMessage only suppresses these log lines; it changes nothing else.
                if (!hideMessage)
                {
                    sb.AppendLine("Konstruktor SoapReader: DIC nebylo vlozeno, ctu z vlozeneho souboru");
                }

                // FileMode.Open throws if the file does not exist, so a bad path fails here rather
                // than when sending.
                input = new FileStream(id, FileMode.Open, FileAccess.Read);

                if (!hideMessage)
                {
                    sb.AppendLine("Konstruktor SoapReader: OK");
                }

                insertedDIC = false;
            }
            else
            {
                DIC = id;
                if (!hideMessage)
                {
                    sb.AppendLine("Konstruktor SoapReader: DIC bylo vlozeno, xml pro odeslani bude vytvoreno uvnitr aplikace");
                }

                insertedDIC = true;
            }

            // url is stored in both modes and is not checked until WebRequest.Create runs in
            // saveResponse.
            this.url = url;
        }

        /// <summary>
        /// Odeslani XML k pozadanym webove sluzbe a ziskani odpovedi zpet
        /// </summary>
        /// <param name="filePath">cesta pro ulozeni souboru</param>
        /// <param name="sb">StringBuilder pro logovani</param>
        public void saveResponse(string filePath, StringBuilder sb)
        {
            if (insertedDIC)
            {
                sb.AppendLine("SoapReader saveResponse: vytvoreni pozadavku na zaklade vlozeneho DIC");
                // The stored value becomes the text of the dic element in a fixed envelope.
                string request = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><StatusNespolehlivyPlatceRequest xmlns=\"http://adis.mfcr.cz/rozhraniCRPDPH/\"><dic>" + DIC + "</dic></StatusNespolehlivyPlatceRequest></soapenv:Body></soapenv:Envelope>";

                sb.AppendLine("SoapReader saveResponse: Vytvoreni HttpWebRequest");
                var req = (HttpWebRequest)WebRequest.Create(url);
                // The SOAPAction header value includes its surrounding double quotes.
                req.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
                req.ContentType = "text/xml; charset=\"utf-8\"";
                req.Accept = "text/xml";
                req.Method = "POST";

                sb.AppendLine("SoapReader saveResponse: Odeslani pozadavku na server");
                // StreamWriter writes UTF-8 by default, matching the charset in ContentType.
                // Disposing the writer in the using blocks flushes the body and closes the request
                // stream before GetResponse is called.
                using(Stream stm = req.GetRequestStream())
                {
                    using(StreamWriter stmw = new StreamWriter(stm))
                    {
                        stmw.Write(request);
                    }
                }

                // Call web service
                sb.AppendLine("SoapReader saveResponse: Vytvoreni WebResponse objektu");
                // GetResponse throws WebException for an error HTTP status or a network failure,
                // so in that case no output file is created.
                WebResponse resp = req.GetResponse();

                // Get the response stream
                sb.AppendLine("SoapReader saveResponse: Ziskani odpovedi ze serveru");
                Stream respStr = resp.GetResponseStream();

                sb.AppendLine("SoapReader saveResponse: OK");
                sb.AppendLine("SoapReader saveResponse: Cteni odpovedi");
                StreamReader rdr = new StreamReader(respStr);

                // The reply is read completely into memory before the output file is opened.
                string responseString = rdr.ReadToEnd();
                respStr.Close();
                respStr.Dispose();
                rdr.Close();
                rdr.Dispose();
                resp.Close();
                sb.AppendLine("SoapReader saveResponse: Zavreni spojeni pro odpoved");
                sb.AppendLine("SoapReader saveResponse: OK");

                sb.AppendLine("SoapReader saveResponse: Vytvoreni souboru pro zapis:" + filePath);
                // FileMode.Create replaces an existing file at filePath, so an earlier response
                // there is overwritten.
                FileStream objFilestream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                sb.AppendLine("SoapReader saveResponse: Zapsani dat do souboru");
                StreamWriter objStreamWriter = new StreamWriter(objFilestream);
                objStreamWriter.Write(responseString);
                sb.AppendLine("SoapReader saveResponse: OK");

                // write to and close the file
                objStreamWriter.Close();
                sb.AppendLine("SoapReader saveResponse: Uzavreni zapisoveho streamu");
                objStreamWriter.Dispose();
                sb.AppendLine("SoapReader saveResponse: Uvolneni pameti");
                objFilestream.Close();
                sb.AppendLine("SoapReader saveResponse: Zavreni souboru");
                objFilestream.Dispose();
                sb.AppendLine("SoapReader saveResponse: Uvolneni pameti");
            }
            else
            {
                sb.AppendLine("SoapReader saveResponse: vytvoreni pozadavku na zaklade vlozeneho souboru");
                sb.AppendLine("SoapReader saveResponse: Otevreni souboru s pozadavkem");
                sb.AppendLine("SoapReader saveResponse: Napojeni se na soubor s pozadavkem");
                // StreamReader decodes the file as UTF-8 unless a byte order mark names another
                // encoding, and the text is then sent unchanged.
                StreamReader SR = new StreamReader(input);
                sb.AppendLine("SoapReader saveResponse: Cteni souboru az do konce");
                string request = SR.ReadToEnd();
                sb.AppendLine("SoapReader saveResponse: Uzavreni filestreamu a readeru");
                SR.Close();
                SR.Dispose();
                input.Close();
                input.Dispose();
                sb.AppendLine("SoapReader saveResponse: OK");

                // Create POST HTTP request
                sb.AppendLine("SoapReader saveResponse: Vytvoreni pozadavku na odpoved od serveru");
                // The HTTP setup below repeats the one in the other branch, so any change to
                // headers must be made in both.
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
                req.ContentType = "text/xml; charset=\"utf-8\"";
                req.Accept = "text/xml";
                req.Method = "POST";
                
                sb.AppendLine("SoapReader saveResponse: Odeslani pozadavku na server");
                using(Stream stm = req.GetRequestStream())
                {
                    using(StreamWriter stmw = new StreamWriter(stm))
                    {
                        stmw.Write(request);
                    }
                }

                // Call web service
                sb.AppendLine("SoapReader saveResponse: Vyzadani odpovedi od serveru");
                WebResponse resp = req.GetResponse();

                // Get the response stream
                sb.AppendLine("SoapReader saveResponse: Cteni odpovedi ze serveru");
                Stream respStr = resp.GetResponseStream();
                StreamReader rdr = new StreamReader(respStr);

                string responseString = rdr.ReadToEnd();
                resp.Close();

                sb.AppendLine("SoapReader saveResponse: OK");
                sb.AppendLine("SoapReader saveResponse: Zapis odpovedi do souboru: " + filePath);
                // create a write stream
                FileStream objFilestream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                // Create an Instance of StreamWriter to write text to a file                
                StreamWriter objStreamWriter = new StreamWriter(objFilestream);

                // write to and close the file
                objStreamWriter.Write(responseString);
                // Closing the writer flushes the text into the file before the file stream itself
                // is closed.
                objStreamWriter.Close();
                objStreamWriter.Dispose();
                objFilestream.Close();
                objFilestream.Dispose();
                              
                sb.AppendLine("SoapReader saveResponse: OK - Uvolneni pameti");
            }
        }
    }
}
