/*
 * Posts one SOAP request over HTTP and writes the raw response body to a file, appending a line to
 * a shared StringBuilder before each step. The constructor fixes the mode. In tax-ID mode,
 * saveResponse builds a StatusNespolehlivyPlatceRequest envelope around the ID. In file mode, the
 * request file is opened immediately and saveResponse reads it whole and sends it unchanged. Both
 * modes then use the same headers, send, read and write steps. Network and HTTP errors are not
 * caught here, so the log ends at the last step reached.
 */
using System.Text;
using System.IO;
using System.Net;

namespace lorleto
{
    public class SoapReaderADIS
    {
        private string url;
        /// <summary>
        /// Opened by the constructor and closed by saveResponse; it stays null in tax-ID mode.
        /// </summary>
        private FileStream input;
        private bool insertedDIC;
        private string DIC;

        /// <summary>
        /// hideMessage only silences the constructor's own log lines. When it is true, sb is not
        /// touched here.
        /// </summary>
        public SoapReaderADIS(string id, string url, bool dic, StringBuilder sb, bool hideMessage = false)
        {
            if (!dic)
            {
                
                if (!hideMessage)
                {
                    sb.AppendLine("Konstruktor SoapReader: DIC nebylo vlozeno, ctu z vlozeneho souboru");
                }                
                // Throws at construction if the path cannot be opened. The file is then held open
                // until saveResponse reads it.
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
            this.url = url;
        }

        public void saveResponse(string filePath, StringBuilder sb)
        {
            if (insertedDIC)
            {
                sb.AppendLine("SoapReader saveResponse: vytvoreni pozadavku na zaklade vlozeneho DIC");
                // The tax ID is pasted in verbatim, so characters such as < or & must already be
                // escaped, or the envelope is not well-formed XML.
                string request = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><StatusNespolehlivyPlatceRequest xmlns=\"http://adis.mfcr.cz/rozhraniCRPDPH/\"><dic>" + DIC + "</dic></StatusNespolehlivyPlatceRequest></soapenv:Body></soapenv:Envelope>";

                sb.AppendLine("SoapReader saveResponse: Vytvoreni HttpWebRequest");

                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
                // Both modes send the same quoted SOAPAction value.
                wr.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
                wr.ContentType = "text/xml; charset=\"utf-8\"";
                wr.Accept = "text/xml";

                wr.Method = "POST";

                sb.AppendLine("SoapReader saveResponse: Odeslani pozadavku na server");
                // Disposing the writer and stream here completes the request body before
                // GetResponse is called. The writer encodes UTF-8 without a BOM, which matches the
                // declared charset.
                using (Stream requestStream = wr.GetRequestStream())
                using (StreamWriter requestSWriter = new StreamWriter(requestStream))
                {
                    requestSWriter.Write(request);
                }                

                sb.AppendLine("SoapReader saveResponse: Vytvoreni WebResponse objektu");
                // A non-success status, such as a SOAP fault returned with 500, throws
                // WebException here. In that case no output file is written.
                WebResponse wrResponse = wr.GetResponse();

                sb.AppendLine("SoapReader saveResponse: Ziskani odpovedi ze serveru");
                Stream responseStream = wrResponse.GetResponseStream();

                sb.AppendLine("SoapReader saveResponse: OK");
                sb.AppendLine("SoapReader saveResponse: Cteni odpovedi");
                StreamReader responseReader = new StreamReader(responseStream);

                // The whole body is held in memory as a string, decoded as UTF-8 unless the reply
                // starts with a byte-order mark.
                string response = responseReader.ReadToEnd();
                responseStream.Close();
                responseStream.Dispose();
                responseReader.Close();
                responseReader.Dispose();
                wrResponse.Close();
                sb.AppendLine("SoapReader saveResponse: Zavreni spojeni pro odpoved");

                sb.AppendLine("SoapReader saveResponse: OK");
                sb.AppendLine("SoapReader saveResponse: Vytvoreni souboru pro zapis:" + filePath);
                // FileMode.Create truncates an existing file at filePath or creates a new one.
                FileStream outputFile = new FileStream(filePath, FileMode.Create, FileAccess.Write);

                sb.AppendLine("SoapReader saveResponse: Zapsani dat do souboru");

                // The response is written as UTF-8 without a BOM, whatever encoding the server
                // used.
                StreamWriter outputWriter = new StreamWriter(outputFile);

                outputWriter.Write(response);

                sb.AppendLine("SoapReader saveResponse: OK");

                // Closing the writer flushes it and also closes outputFile, so the later Close and
                // Dispose calls do nothing more.
                outputWriter.Close();
                sb.AppendLine("SoapReader saveResponse: Uzavreni zapisoveho streamu");
                outputWriter.Dispose();
                sb.AppendLine("SoapReader saveResponse: Uvolneni pameti");

                outputFile.Close();
                sb.AppendLine("SoapReader saveResponse: Zavreni souboru");
                outputFile.Dispose();
                sb.AppendLine("SoapReader saveResponse: Uvolneni pameti");
            }
            else
            {
                sb.AppendLine("SoapReader saveResponse: vytvoreni pozadavku na zaklade vlozeneho souboru");
                sb.AppendLine("SoapReader saveResponse: Otevreni souboru s pozadavkem");
                sb.AppendLine("SoapReader saveResponse: Napojeni se na soubor s pozadavkem");
                // The file is decoded as UTF-8 by default, or by its byte-order mark, and then
                // re-sent as UTF-8.
                StreamReader inputStream = new StreamReader(input);
                string request;
                
                sb.AppendLine("SoapReader saveResponse: Cteni souboru az do konce");
                request = inputStream.ReadToEnd();

                sb.AppendLine("SoapReader saveResponse: Uzavreni filestreamu a readeru");
                inputStream.Close();
                inputStream.Dispose();
                // After this, input is closed. A second saveResponse on the same file-mode
                // instance fails when it wraps the closed stream.
                input.Close();
                input.Dispose();                

                sb.AppendLine("SoapReader saveResponse: OK");
                sb.AppendLine("SoapReader saveResponse: Vytvoreni pozadavku na odpoved od serveru");

                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
                wr.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
                wr.ContentType = "text/xml; charset=\"utf-8\"";
                wr.Accept = "text/xml";

                wr.Method = "POST";

                sb.AppendLine("SoapReader saveResponse: Odeslani pozadavku na server");
                using (Stream requestStream = wr.GetRequestStream())
                using (StreamWriter requestSWriter = new StreamWriter(requestStream))
                {
                    requestSWriter.Write(request);
                }
                sb.AppendLine("SoapReader saveResponse: Vyzadani odpovedi od serveru");
                WebResponse wrResponse = wr.GetResponse();

                sb.AppendLine("SoapReader saveResponse: Cteni odpovedi ze serveru");
                Stream responseStream = wrResponse.GetResponseStream();                

                StreamReader responseReader = new StreamReader(responseStream);
                string response = responseReader.ReadToEnd();
                // Closing the response also releases its stream, which responseReader reads from.
                wrResponse.Close();
                
                sb.AppendLine("SoapReader saveResponse: OK");
                sb.AppendLine("SoapReader saveResponse: Zapis odpovedi do souboru: " + filePath);
                FileStream outputFile = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                StreamWriter outputWriter = new StreamWriter(outputFile);

                outputWriter.Write(response);

                outputWriter.Close();
                outputWriter.Dispose();

                outputFile.Close();
                outputFile.Dispose();

                sb.AppendLine("SoapReader saveResponse: OK - Uvolneni pameti");
            }
        }
    }

}
