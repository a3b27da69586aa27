using System;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using Ionic.Zip;

namespace FentaRa.InsuranceBrasalin.UtilityClasses
{
    public static class UtilityClass
    {
        #region Získání verze
        ///
        /// <summary>
        /// Získání programové verze pro informační hlášku.
        /// </summary>
        /// <returns>Data version.</returns>
        public static Version getRunningVersion()
        {
            // This is the assembly version of whichever assembly contains this class.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
        #endregion

        #region Základní kódování
        ///
        /// <summary>
        /// Převede ASCII řetězec do base64.
        /// </summary>
        ///<param name="plainText">Text v ASCII ke konverzi do base64.</param>
        /// <returns>Base64 kódování zadaného textu.</returns>
        public static string Base64Encode(string plainText)
        {
            // Characters outside ASCII become '?' before encoding. For example, "ab" becomes
            // "YWI=".
            var plainTextBytes = System.Text.Encoding.ASCII.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        #endregion

    }
}
