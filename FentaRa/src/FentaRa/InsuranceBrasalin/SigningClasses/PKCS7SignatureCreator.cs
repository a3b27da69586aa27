/*
 * Produces a detached CMS (PKCS#7) signature over a string and returns it as Base64 between BEGIN
 * and END PKCS7 lines. The two overloads differ only in where the certificate comes from: one
 * opens a file with a password, the other takes a certificate that is passed in. Both store that
 * certificate in the shared static field before signing.
 */
using System;
using System.Text;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FentaRa.InsuranceBrasalin.SigningClasses
{
    public static class PKCS7SignatureCreator
    {
        /// <summary>
        /// This holds the certificate used by the most recent signing call; each call overwrites
        /// it.
        /// </summary>
        public static X509Certificate2 certificate;
        public static string GetSignatureString(string stringToSign, Encoding xmlEncoding, 
            string certificateFilePath, string certificatePassword)
        {
            //Přeměna dokumentu ve stringu na byteovou sekvenci
            byte[] _dataToSign = System.Text.Encoding.UTF8.GetBytes(stringToSign);

            // The string is signed as its UTF-8 bytes, so a verifier must hash the same text
            // encoded as UTF-8 to get a match.
            ContentInfo _contentInfo = new ContentInfo(_dataToSign);

            certificate = new X509Certificate2(certificateFilePath, certificatePassword);

            // The signature is detached: the encoded output holds only the signature, not the
            // signed bytes.
            SignedCms objSignedCms = new SignedCms(_contentInfo, true);

            CmsSigner objCmsSigner = new CmsSigner(
                SubjectIdentifierType.IssuerAndSerialNumber,
                certificate
                );
            // No certificates are embedded. The signer is identified only by issuer and serial
            // number, so a verifier needs the certificate from elsewhere.
            objCmsSigner.IncludeOption = X509IncludeOption.None;

            objCmsSigner.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1");

            //Nutné pro k vyplnění, aby nevrátilo chybu "Value does not falss within the expected range"
            objCmsSigner.SignedAttributes.Add(new Pkcs9SigningTime());

            // Passing true asks for the private key without prompting the user.
            objSignedCms.ComputeSignature(objCmsSigner, true);

            var objSignedData = objSignedCms.Encode();

            // InsertLineBreaks breaks the Base64 text every 76 characters.
            string objSignedDataString = Convert.ToBase64String(objSignedData, Base64FormattingOptions.InsertLineBreaks);

            return "-----BEGIN PKCS7-----\r\n" +
                objSignedDataString +
                "\r\n-----END PKCS7-----\r\n";
        }

        public static string GetSignatureString(string stringToSign, Encoding xmlEncoding, X509Certificate2 certificateToUse)
        {
            //Přeměna dokumentu ve stringu na byteovou sekvenci
            byte[] _dataToSign = System.Text.Encoding.UTF8.GetBytes(stringToSign);

            ContentInfo _contentInfo = new ContentInfo(_dataToSign);

            // The caller's certificate is stored and used directly; every step after this matches
            // the file-based overload.
            certificate = certificateToUse;

            SignedCms objSignedCms = new SignedCms(_contentInfo, true);

            CmsSigner objCmsSigner = new CmsSigner(
                SubjectIdentifierType.IssuerAndSerialNumber,
                certificate
                );
            objCmsSigner.IncludeOption = X509IncludeOption.None;

            objCmsSigner.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1");

            //Nutné pro k vyplnění, aby nevrátilo chybu "Value does not falss within the expected range"
            objCmsSigner.SignedAttributes.Add(new Pkcs9SigningTime());

            objSignedCms.ComputeSignature(objCmsSigner, true);

            var objSignedData = objSignedCms.Encode();

            string objSignedDataString = Convert.ToBase64String(objSignedData, Base64FormattingOptions.InsertLineBreaks);

            return "-----BEGIN PKCS7-----\r\n" +
                objSignedDataString +
                "\r\n-----END PKCS7-----\r\n";
        }
    }

}
