/*
 * Builds the SOAP request that carries a body. GetXml creates a new XmlDocument with Envelope,
 * Header and Body, puts a WS-Security header holding the certificate in base64, and imports a copy
 * of Body. With sign true, it signs the Body element, referenced by its wsu:Id, with the
 * certificate's RSA private key. SHA-256 or SHA-1 is used as SignAlgorithm says, and the resulting
 * Signature is added to the security header. Certificate and Body must be set before the call, and
 * SignAlgorithm defaults to SHA-256.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace IxveDex
{
    /// <summary>
    /// A SOAP 1.1 envelope around Body with a WS-Security header that carries the certificate as a
    /// BinarySecurityToken and, when signing, an XML signature over the Body.
    /// </summary>
    public class SoapMessage
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string X509TokenType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";

        public X509Certificate2 Certificate { get; set; }
        public XmlElement Body { get; set; }
        /// <summary>
        /// Any value other than SHA256 selects the SHA-1 signature and digest URIs.
        /// </summary>
        public SignAlgorithm SignAlgorithm { get; set; } = SignAlgorithm.SHA256;

        public XmlDocument GetXml(bool sign)
        {
            // Whitespace is kept so the Body text is saved exactly as it was digested.
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            XmlElement envelope = document.CreateElement("soap", "Envelope", SoapNs);
            document.AppendChild(envelope);
            XmlElement header = document.CreateElement("soap", "Header", SoapNs);
            envelope.AppendChild(header);

            XmlElement security = document.CreateElement("wsse", "Security", WsseNs);
            security.SetAttribute("xmlns:wsu", WsuNs);
            // mustUnderstand="1" in the SOAP namespace tells the receiver it must process the
            // Security header or reject the message.
            XmlAttribute mustUnderstand = document.CreateAttribute("soap", "mustUnderstand", SoapNs);
            mustUnderstand.Value = "1";
            security.Attributes.Append(mustUnderstand);
            header.AppendChild(security);

            // Both Ids are new GUIDs in "N" form (32 hex digits, no dashes), so every call yields
            // different Ids. The signature's references only work because they reuse the exact
            // values set here.
            string tokenId = "X509-" + Guid.NewGuid().ToString("N");
            XmlElement token = document.CreateElement("wsse", "BinarySecurityToken", WsseNs);
            token.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
            token.SetAttribute("ValueType", X509TokenType);
            SetWsuId(token, tokenId);
            // RawData is the DER-encoded certificate alone, so only the public part travels in the
            // token.
            token.InnerText = Convert.ToBase64String(Certificate.RawData);
            security.AppendChild(token);

            string bodyId = "id-" + Guid.NewGuid().ToString("N");
            XmlElement body = document.CreateElement("soap", "Body", SoapNs);
            SetWsuId(body, bodyId);
            // Body belongs to another document and must be imported before it can be appended. The
            // import makes a deep copy, leaving the caller's element unchanged.
            body.AppendChild(document.ImportNode(Body, true));
            envelope.AppendChild(body);

            if (sign)
            {
                bool sha256 = SignAlgorithm == SignAlgorithm.SHA256;
                // Signing needs a certificate that holds an RSA private key.
                SignedXmlWithId signedXml = new SignedXmlWithId(document) { SigningKey = Certificate.GetRSAPrivateKey() };
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                signedXml.SignedInfo.SignatureMethod = sha256 ? "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256" : SignedXml.XmlDsigRSASHA1Url;

                // Only the Body is referenced, through the wsu:Id set above; the header and the
                // token are not covered by the digest.
                Reference reference = new Reference("#" + bodyId) { DigestMethod = sha256 ? "http://www.w3.org/2001/04/xmlenc#sha256" : SignedXml.XmlDsigSHA1Url };
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(reference);

                // KeyInfo points to the BinarySecurityToken through its Id instead of repeating
                // the certificate.
                XmlElement tokenReference = document.CreateElement("wsse", "SecurityTokenReference", WsseNs);
                XmlElement tokenLink = document.CreateElement("wsse", "Reference", WsseNs);
                tokenLink.SetAttribute("URI", "#" + tokenId);
                tokenLink.SetAttribute("ValueType", X509TokenType);
                tokenReference.AppendChild(tokenLink);
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoNode(tokenReference));

                // The signature is computed with Body already in the document. It is then added
                // into Security, outside the signed Body, so adding it leaves the digest valid.
                signedXml.ComputeSignature();
                security.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            }
            return document;
        }

        private static void SetWsuId(XmlElement element, string id)
        {
            // Creating the attribute with the wsu prefix and namespace yields wsu:Id, the
            // attribute the "#" references are matched against.
            XmlAttribute attribute = element.OwnerDocument.CreateAttribute("wsu", "Id", WsuNs);
            attribute.Value = id;
            element.Attributes.Append(attribute);
        }
    }
}
