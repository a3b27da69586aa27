// Stand-in for the CSSZ e-filing gateway (VREP), its submission and poll addresses. The gateway's
// own certificate with its private key is the PFX given as gateway=FILE with gatewayPassword=.
namespace WebServices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml.Linq;

    static class Cssz
    {
        static readonly XNamespace Ns = "http://www.govtalk.gov.uk/CM/envelope";
        static readonly Dictionary<string, Tuple<string, X509Certificate2>> Filings = new Dictionary<string, Tuple<string, X509Certificate2>>();

        public static Reply Submission(string body)
        {
            var envelope = XDocument.Parse(body);
            byte[] filing;
            X509Certificate2 signer;
            try
            {
                var gateway = new X509Certificate2(Program.Settings["gateway"], Program.Settings["gatewayPassword"]);
                var enveloped = new EnvelopedCms();
                enveloped.Decode(Convert.FromBase64String(Element(envelope, "Data").Value));
                enveloped.Decrypt(new X509Certificate2Collection(gateway));
                filing = Gzip(enveloped.ContentInfo.Content, CompressionMode.Decompress);

                var signature = new SignedCms(new ContentInfo(filing), true);
                signature.Decode(Convert.FromBase64String(Element(envelope, "Signature").Value));
                signature.CheckSignature(true);
                signer = signature.SignerInfos[0].Certificate;
            }
            catch (Exception e)
            {
                return Error("Podání nelze přijmout: " + e.Message);
            }
            string correlationId = Guid.NewGuid().ToString("N").ToUpper();
            Filings[correlationId] = Tuple.Create(XDocument.Parse(Encoding.UTF8.GetString(filing)).Root.Name.LocalName, signer);
            return Message("acknowledgement", correlationId, null);
        }

        public static Reply Poll(string body)
        {
            string correlationId = Element(XDocument.Parse(body), "CorrelationID").Value.Trim();
            Tuple<string, X509Certificate2> filing;
            if (!Filings.TryGetValue(correlationId, out filing))
                return Error("Neznámé CorrelationID: " + correlationId);

            string receipt = new XElement("Potvrzeni", new XElement("Podani", filing.Item1), new XElement("CorrelationID", correlationId)).ToString();
            var enveloped = new EnvelopedCms(new ContentInfo(Gzip(Encoding.UTF8.GetBytes(receipt), CompressionMode.Compress)));
            enveloped.Encrypt(new CmsRecipient(filing.Item2));
            return Message("response", correlationId, new XElement(Ns + "Data",
                new XAttribute("encryptionAlgorithm", "PKCS7"), new XAttribute("compression", "GZIP"),
                Convert.ToBase64String(enveloped.Encode())));
        }

        static XElement Element(XDocument document, string localName)
        {
            return document.Descendants().Single(e => e.Name.LocalName == localName);
        }

        static byte[] Gzip(byte[] data, CompressionMode mode)
        {
            var output = new MemoryStream();
            if (mode == CompressionMode.Compress)
                using (var gzip = new GZipStream(output, mode))
                    gzip.Write(data, 0, data.Length);
            else
                using (var gzip = new GZipStream(new MemoryStream(data), mode))
                    gzip.CopyTo(output);
            return output.ToArray();
        }

        static Reply Message(string qualifier, string correlationId, XElement body, XElement errors = null)
        {
            return new Reply
            {
                Body = new XDocument(new XElement(Ns + "GovTalkMessage",
                    new XElement(Ns + "EnvelopeVersion", "2.0"),
                    new XElement(Ns + "Header", new XElement(Ns + "MessageDetails",
                        new XElement(Ns + "Class", "VREP"),
                        new XElement(Ns + "Qualifier", qualifier),
                        correlationId == null ? null : new XElement(Ns + "CorrelationID", correlationId))),
                    new XElement(Ns + "GovTalkDetails", new XElement(Ns + "Keys"), errors),
                    new XElement(Ns + "Body", body))).ToString()
            };
        }

        static Reply Error(string text)
        {
            return Message("error", null, null, new XElement(Ns + "GovTalkErrors", new XElement(Ns + "Error",
                new XElement(Ns + "RaisedBy", "Gateway"), new XElement(Ns + "Number", "1001"),
                new XElement(Ns + "Type", "fatal"), new XElement(Ns + "Text", text))));
        }
    }
}
