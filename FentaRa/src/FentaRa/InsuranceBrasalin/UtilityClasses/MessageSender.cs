/*
 * Posts an XML string to a URL as a form field named request and returns the response body as
 * text. postXMLData does this synchronously with WebClient, and postXMLDataNew does it
 * asynchronously with HttpClient; the signing flow calls postXMLDataNew.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Collections.Specialized;

namespace FentaRa.InsuranceBrasalin.UtilityClasses
{
    public static class MessageSender
    {
        public static string postXMLData(string destinationUrl, string requestXml, Encoding encoding)
        {
            string responseXml = "";

            using (var wb = new WebClient())
            {
                wb.Encoding = encoding;

                var data = new NameValueCollection();
                data["request"] = requestXml;

                // The raw response bytes are decoded with the caller's encoding, whatever charset
                // the server declares.
                responseXml = encoding.GetString
                    (wb.UploadValues(destinationUrl, data));
            }

            return responseXml;
        }

        #region CsszTest
        public async static System.Threading.Tasks.Task<string> postXMLDataNew(string destinationUrl, string requestXml, Encoding enc)
        {

            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "request", requestXml }
                };

                using (var content = new FormUrlEncodedContent(values))
                {
                    using (var response = await client.PostAsync(destinationUrl, content))
                    {

                        // A status outside the 2xx range throws HttpRequestException instead of
                        // returning the body.
                        response.EnsureSuccessStatusCode();

                        using (HttpContent responseContent = response.Content)
                        {
                            // HttpClient decodes this text using the charset declared in the
                            // response's content type.
                            var responseString = await responseContent.ReadAsStringAsync();

                            return responseString;

                        }

                    }
                }
            }
        }
        #endregion
    }
}
