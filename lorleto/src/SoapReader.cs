/*
 * Sends one SOAP request by HTTP POST to a given URL and writes the raw response text to a file.
 * The constructor picks where the request comes from. It is either a file whose whole contents
 * form the envelope, opened at once for reading, or a DIC value that saveResponse wraps in a fixed
 * envelope. Both branches of saveResponse then set the same headers, post the body, read the
 * response into a string and overwrite the output file.
 */
using System;
using System.IO;
using System.Net;

namespace lorleto
{
    public class SoapReader
    {
        //constructor s url, id (soubor nebo DIC - cislo dic), dic
        string url;
        FileStream input;
        /// <summary>
        /// True when the constructor received a DIC value; in that case input stays null and
        /// saveResponse builds the envelope itself.
        /// </summary>
        bool insertedDIC;
        string DIC;

        public SoapReader(string id, string url, bool dic)
        {
              
            if (!dic)
            {
                // Opening the file here means a missing or unreadable file fails in the
                // constructor rather than later; the stream is closed only inside saveResponse.
                input = new FileStream(id, FileMode.Open, FileAccess.Read);
                insertedDIC = false;
            }

            else
            {
                DIC = id;
                insertedDIC = true;
            }
                
  
            this.url = url;
        }

    public void saveResponse(string filePath)
        {
            if (insertedDIC)
            {
                string Req = "";


                // The DIC string is concatenated into the XML as given, with no escaping, inside
                // the dic element of the request body.
                Req = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><StatusNespolehlivyPlatceRequest xmlns=\"http://adis.mfcr.cz/rozhraniCRPDPH/\"><dic>" + DIC + "</dic></StatusNespolehlivyPlatceRequest></soapenv:Body></soapenv:Envelope>";

                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);

                request.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
                request.ContentType = "text/xml; charset=\"utf-8\"";
                request.Accept = "text/xml";
                request.Method = "POST";

                using (Stream stream = request.GetRequestStream())
                {
                    // Disposing the writer flushes the envelope into the request stream before
                    // GetResponse sends the request.
                    using (StreamWriter writer = new StreamWriter(stream)) writer.Write(Req);
                }

                WebResponse response = request.GetResponse();

                Stream output = response.GetResponseStream();
                StreamReader reader = new StreamReader(output);
                string responseString = reader.ReadToEnd();
                response.Close();

                // FileMode.Create truncates an existing file, so each call replaces any earlier
                // response saved at that path.
                FileStream outputFile = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                StreamWriter outputWriter = new StreamWriter(outputFile);
                outputWriter.Write(responseString);

                outputWriter.Close();
                outputFile.Close();

            }

            else
            {
                string Req = "";
                HttpWebRequest request;

                StreamReader inputReader = new StreamReader(input);
                Req = inputReader.ReadToEnd();
                Console.WriteLine(Req);

                inputReader.Close();
                // The input stream is closed here, so saveResponse can run only once on a
                // file-based instance.
                input.Close();

                // Odpoveď z webservice - ktorú uložíme do Stringu

                request = (HttpWebRequest)WebRequest.Create(url);

                request.Headers.Add("SOAPAction", "\"http://tempuri.org/Register\"");
                request.ContentType = "text/xml; charset=\"utf-8\"";
                request.Accept = "text/xml";
                request.Method = "POST";

                using (Stream stream = request.GetRequestStream())
                {
                    using (StreamWriter writer = new StreamWriter(stream)) writer.Write(Req);
                }

                WebResponse response = request.GetResponse();

                Stream output = response.GetResponseStream();
                StreamReader reader = new StreamReader(output);
                string responseString = reader.ReadToEnd();
                response.Close();

                FileStream outputFile = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                StreamWriter outputWriter = new StreamWriter(outputFile);
                outputWriter.Write(responseString);

                outputWriter.Close();
                outputFile.Close();

            }
        }
    }
}
