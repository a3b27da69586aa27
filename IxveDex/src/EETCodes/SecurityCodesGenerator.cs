namespace IxveDex.EETCodes
{
    using IxveDex.UtilityClasses;
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class SecurityCodesGenerator
    {
        /// <summary>
        /// Ořízní délku stringu v závislosti na zadání.
        /// </summary>
        /// <param name="str">String to truncate</param>
        /// <param name="maxLength">Max len for the string</param>
        /// <returns>Truncated string</returns>
        public static string TruncateLongString(this string str, int maxLength)
        {
            // Shorter strings are returned whole; a null str throws.
            return str.Substring(0, Math.Min(str.Length, maxLength));
        }

        /// <summary>
        /// DIČ se zadá bez předpony "CZ".
        /// Kód CCCC je tvořen pouze písmeny A–Z a číslicemi 0–9.
        /// </summary>
        /// <param name="DIC">string with Czech DIC number which represents FIRM.</param>
        /// <returns>Code represetn firm HEX like B123</returns>
        public static string GenerateLicenseCode(string DIC)
        {
            // Delete non numeric characters
            DIC = Regex.Replace(DIC, "[^0-9.]", "");
            // Left-padding with '7' keeps the quotient long enough to yield at least four
            // characters.
            while (DIC.Length < 10) // if dic is not 10 chars long algorithmus for code generation can fail....
                DIC = "7" + DIC;
            // The regex keeps dots, so a dot in the input makes this conversion throw. Example:
            // "12345678" becomes "7712345678", divided by 11 gives 701122334.
            ulong dic = Convert.ToUInt64(DIC) / 11;

            string dicInChar = dic.ToString();
            string code = "";
            string sign = "";

            // Digits are consumed in pairs; a trailing odd digit is dropped. Example: 701122334
            // gives pairs 70, 11, 22, 33, so the code is "F123".
            foreach (char s in dicInChar)
            {
                sign += s;
                if (sign.Length == 2)
                {
                    int i = Convert.ToInt32(sign);
                    // Pairs 65 to 90 map to ASCII letters A to Z; any other pair contributes only
                    // its second digit, so the result holds only A–Z and 0–9.
                    if (i >= 65 && i <= 90) //we doesnt wont numbers either numbers with non capital letter
                    {
                        char ch = Convert.ToChar(i);
                        code += ch.ToString().ToUpper();
                    }
                    else
                    {
                        code += sign[1];
                    }
                    sign = "";
                }
            }
            code = code.TruncateLongString(4);
            return code.ToString();
        }

        /// <summary>
        /// Generuje BKP kód
        /// </summary>
        /// <param name="PKP">string obsahující jednotlivá data podepsaná pomocí soukromého klíče. ALG RSA - SHA256</param>
        /// <returns>BKP kód profomatovaný na daný formát (xx-xxxxx...)</returns>
        public static string GenerateBKP(string PKP)
        {
            // PKP must be valid Base64; the hash is over the decoded signature bytes, not the
            // text.
            byte[] bytes = Convert.FromBase64String(PKP);

            using (SHA1Managed sha1 = new SHA1Managed())
            {
                // The hash is a 20-byte SHA-1 digest rendered as dash-separated hex before
                // reformatting.
                return UtilityClass.EETFormatDashesInHexString(BitConverter.ToString(sha1.ComputeHash(bytes)));
            }
        }

        /// <summary>
        /// Generates PackedKeyPair code
        /// </summary>
        /// <param name="dic_popl">DIČ poplatníka</param>
        /// <param name="id_provoz">Identifikátor provozovny</param>
        /// <param name="id_pokl">Identifikátor pokladního zařízení</param>
        /// <param name="porad_cis">Pořadové číslo účtenky</param>
        /// <param name="dat_trzby">Datum a čas tržby as 2016-03-20T10:04:21 </param>
        /// <param name="celk_trzba">Celková částka tržby v Kč as -123456.23</param>
        /// <param name="certificate">Certifikát, ze kterého je brán privátní klíč</param>
        /// <returns>PKP kód, sestaven z QWEBsečky a podepsaný soukroným klíčem z certifikátu</returns>
        public static string GeneratePKP(string dic_popl, string id_provoz, string id_pokl, string porad_cis, string dat_trzby, string celk_trzba, X509Certificate2 certificate)
        {

            // Registers the SHA-256 RSA signature description under its XML-DSig URI so this name
            // can be resolved by CryptoConfig.
            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

            // Zřetězení částí QWE
            string buffer = dic_popl + '|' + id_provoz + '|' + id_pokl + '|' + porad_cis + '|' + dat_trzby + '|' + celk_trzba;
            byte[] secretkey = null;
            Logger.LogMessage("SecurityCodesGenerator", "Získávám privátní klíč z certifikátu");
            try
            {
                // The cast fails for keys not backed by RSACryptoServiceProvider, and export fails
                // for non-exportable keys; both surface as the message below.
                secretkey = ((RSACryptoServiceProvider)certificate.PrivateKey).ExportCspBlob(true);
            }
            catch (Exception ex)
            {
                throw new Exception("Nepodařilo se načíst privátní klíč. Zkontrolujte zda je certifikát exportovatelný.\r\n\r\n" + "Původní zpráva systému:\r\n" + ex.Message);
            }
            Logger.LogMessage("SecurityCodesGenerator", "Privátní klíč úspěšně zíkán");
            // Type 24 is the enhanced RSA/AES provider, which supports SHA-256; reimporting the
            // key there lets SignData use SHA-256.
            var signingProvider = new RSACryptoServiceProvider(new CspParameters(24 /* PROV_RSA_AES */));
            signingProvider.ImportCspBlob(secretkey);

            // ASCII encoding replaces non-ASCII characters with '?', so the fields are expected to
            // be ASCII.
            byte[] data = Encoding.ASCII.GetBytes(buffer);
            string PKP = Convert.ToBase64String(signingProvider.SignData(data, CryptoConfig.CreateFromName("SHA256"))).Trim();
            signingProvider.Clear();

            return PKP;
        }

        /// <summary>
        /// Signature description pairing RSA PKCS#1 v1.5 with SHA-256 for both signing and
        /// verification.
        /// </summary>
        public sealed class RSAPKCS1SHA256SignatureDescription : SignatureDescription
        {
            public RSAPKCS1SHA256SignatureDescription()
            {
                KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
                DigestAlgorithm = typeof(SHA256Managed).FullName;
                FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
                DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
            }

            public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureDeformatter(key);
                item.SetHashAlgorithm("SHA256");
                return item;
            }

            public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureFormatter(key);
                item.SetHashAlgorithm("SHA256");
                return item;
            }
        }
    }
}
