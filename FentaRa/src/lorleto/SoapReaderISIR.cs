/*
 * Posts the contents of a request file to a SOAP endpoint and saves the reply to a file, logging
 * each step to a shared StringBuilder. The constructor picks the address and opens the file;
 * saveResponse then reads the file, sends it as an HTTP POST and writes the response text, in that
 * order.
 */
namespace lorleto
{
    using System.IO;
    using System.Net;
    using System.Text;

    public class SoapReaderISIR
    {
        private FileStream input;
        /// <summary>
        /// Used unless the constructor receives a non-null url argument.
        /// </summary>
        private string url = "https://isir.justice.cz:8443/isir_cuzk_ws/IsirWsCuzkService";
        public SoapReaderISIR(string inputFilePath, StringBuilder sb, string url = null)
        {
            if (url != null) this.url = url;
            // An empty path leaves input null, and saveResponse then throws when it wraps it in a
            // StreamReader, so a path is required in practice.
            if (inputFilePath.Length > 0)
            {
                sb.AppendLine("Konstruktor SoapReaderISIR: vstupní soubor vložen, načítám vstupní soubor: " + inputFilePath);
                // FileMode.Open throws here when the file is missing.
                this.input = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read);
                sb.AppendLine("Konstruktor SoapReaderISIR: OK");
            }
            else
                sb.AppendLine("Konstruktor SoapReaderISIR: nebyl vložen žádný vstupní soubor, není co posílat, ukončení metody");

            
        }

        public void saveResponse(string outputFilePath, StringBuilder sb)
        {
                sb.AppendLine("SoapReaderISIR saveResponse: vytvoreni pozadavku na zaklade vlozeneho souboru");
                sb.AppendLine("SoapReaderISIR saveResponse: Otevreni souboru s pozadavkem");
                sb.AppendLine("SoapReaderISIR saveResponse: Napojeni se na soubor s pozadavkem");
                // input is closed after reading, so each instance can send only once.
                StreamReader SR = new StreamReader(input);
                sb.AppendLine("SoapReaderISIR saveResponse: Cteni souboru az do konce");
                string request = SR.ReadToEnd();
                sb.AppendLine("SoapReaderISIR saveResponse: Uzavreni filestreamu a readeru");
                SR.Close();
                SR.Dispose();
                input.Close();
                input.Dispose();
                sb.AppendLine("SoapReaderISIR saveResponse: OK");

                // Create POST HTTP request
                sb.AppendLine("SoapReaderISIR saveResponse: Vytvoreni pozadavku na odpoved od serveru");
                var req = (HttpWebRequest)WebRequest.Create(url);
                // Unlike SoapReaderADIS, no SOAPAction header is added; only content type, accept
                // and method are set.
                req.ContentType = "text/xml; charset=\"utf-8\"";
                req.Accept = "text/xml";
                req.Method = "POST";

                sb.AppendLine("SoapReaderISIR saveResponse: Odeslani pozadavku na server");
                // Disposing the StreamWriter flushes the UTF-8 body and closes the request stream
                // before GetResponse sends it.
                using (Stream stm = req.GetRequestStream())
                {
                    using (StreamWriter stmw = new StreamWriter(stm))
                    {
                        stmw.Write(request);
                    }
                }

                // Call web service
                sb.AppendLine("SoapReaderISIR saveResponse: Vyzadani odpovedi od serveru");
                // An error HTTP status makes GetResponse throw WebException, so no output file is
                // written in that case.
                WebResponse resp = req.GetResponse();

                // Get the response stream
                sb.AppendLine("SoapReaderISIR saveResponse: Cteni odpovedi ze serveru");
                Stream respStr = resp.GetResponseStream();
                StreamReader rdr = new StreamReader(respStr);

                string responseString = rdr.ReadToEnd();
                resp.Close();

                sb.AppendLine("SoapReaderISIR saveResponse: OK");
                sb.AppendLine("SoapReaderISIR saveResponse: Zapis odpovedi do souboru: " + outputFilePath);
                // create a write stream
                FileStream objFilestream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write);
                // Create an Instance of StreamWriter to write text to a file                
                StreamWriter objStreamWriter = new StreamWriter(objFilestream);

                // write to and close the file
                objStreamWriter.Write(responseString);
                // The output file was created with FileMode.Create, replacing any earlier one, and
                // closing the writer flushes the text into it.
                objStreamWriter.Close();
                objStreamWriter.Dispose();
                objFilestream.Close();
                objFilestream.Dispose();

                sb.AppendLine("SoapReaderISIR saveResponse: OK - Uvolneni pameti");
        }
    }
}
