/*
 * Sends a ready-made SOAP request file to the ISIR web service and stores the raw reply in an
 * output file, logging each step to the caller's StringBuilder. The constructor opens the request
 * file and may replace the built-in endpoint. saveResponse then reads and closes that file, posts
 * it, and writes the response. An instance therefore serves one call.
 */
using System.Text;
using System.Net;
using System.IO;

namespace lorleto
{    
    public class SoapReaderISIR
    {
        private FileStream input;        
        /// <summary>
        /// Default endpoint, used when the constructor gets no URL.
        /// </summary>
        private string url = "https://isir.justice.cz:8443/isir_cuzk_ws/IsirWsCuzkService";

        public SoapReaderISIR(string inputFilePath, StringBuilder sb, string url = null)
        {
            // Only null keeps the default; any other string, even an empty one, replaces it.
            if (url != null) this.url = url;
            // An empty path only logs a message and leaves input null, so saveResponse then throws
            // when it wraps the null stream. A null path throws here on Length.
            if (inputFilePath.Length > 0)
            {
                sb.AppendLine("Konstruktor SoapReaderISIR: vstupní soubor vložen, načítám vstupní soubor: " + inputFilePath);                
                input = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read);
                sb.AppendLine("Konstruktor SoapReaderISIR: OK");
            }
            else
            {
                sb.AppendLine("Konstruktor SoapReaderISIR: nebyl vložen žádný vstupní soubor, není co posílat, ukončení metody");
            }
        }

        public void saveResponse(string outputFilePath, StringBuilder sb)
        {
            sb.AppendLine("SoapReaderISIR saveResponse: vytvoreni pozadavku na zaklade vlozeneho souboru");
            sb.AppendLine("SoapReaderISIR saveResponse: Otevreni souboru s pozadavkem");
            sb.AppendLine("SoapReaderISIR saveResponse: Napojeni se na soubor s pozadavkem");
            // Reading the file and closing it make this method one-shot per instance.
            StreamReader inputStream = new StreamReader(input);
            string request;            

            sb.AppendLine("SoapReaderISIR saveResponse: Cteni souboru az do konce");
            request = inputStream.ReadToEnd();

            sb.AppendLine("SoapReaderISIR saveResponse: Uzavreni filestreamu a readeru");
            inputStream.Close();
            inputStream.Dispose();
            input.Close();
            input.Dispose();            

            sb.AppendLine("SoapReaderISIR saveResponse: OK");
            sb.AppendLine("SoapReaderISIR saveResponse: Vytvoreni pozadavku na odpoved od serveru");

            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);

            // Same quoted SOAPAction and XML content headers as the ADIS reader.
            wr.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
            wr.ContentType = "text/xml; charset=\"utf-8\"";
            wr.Accept = "text/xml";

            wr.Method = "POST";

            sb.AppendLine("SoapReaderISIR saveResponse: Odeslani pozadavku na server");

            // Disposing the writer closes the request stream, which completes the body before
            // GetResponse.
            using (Stream requestStream = wr.GetRequestStream())
            using (StreamWriter requestSWriter = new StreamWriter(requestStream))
            {
                requestSWriter.Write(request);
            }            

            sb.AppendLine("SoapReaderISIR saveResponse: Vyzadani odpovedi od serveru");
            // An error status throws WebException here, before any output file is created.
            WebResponse wrResponse = wr.GetResponse();

            sb.AppendLine("SoapReaderISIR saveResponse: Cteni odpovedi ze serveru");
            Stream responseStream = wrResponse.GetResponseStream();

            StreamReader responseReader = new StreamReader(responseStream);

            string response = responseReader.ReadToEnd();
            wrResponse.Close();

            sb.AppendLine("SoapReaderISIR saveResponse: OK");
            sb.AppendLine("SoapReaderISIR saveResponse: Zapis odpovedi do souboru: " + outputFilePath);
            // FileMode.Create overwrites an existing output file.
            FileStream outputFile = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write);

            StreamWriter outputWriter = new StreamWriter(outputFile);

            outputWriter.Write(response);

            outputWriter.Close();
            outputWriter.Dispose();                       

            outputFile.Close();
            outputFile.Dispose();

            sb.AppendLine("SoapReaderISIR saveResponse: OK - Uvolneni pameti");            
        }
    }
}
