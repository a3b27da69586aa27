namespace lorleto
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Trida pro rozdeleni vstupnich argumentu ve tvaru klic=hodnota
    /// </summary>
    /// <example> 
    /// Nizsi forma:
    /// INPUT: parameters = {"--argument=some", "parament=other"}
    /// OUTPUT: {"--argument": "some", "parament": "other"}
    /// </example>
    internal static class ParamsParser
    {
        /// <summary>
        /// Hlavni funkce, rozdeli parametry na klicova slova a hodnoty
        /// </summary>
        /// <param name="parameters">parametry k pouziti</param>
        /// <returns>Vrati slovnik klicu a hodnot</returns>
        public static Dictionary<string, string> getParamsDictionary(string[] parameters)
        {
            // Each argument must contain '='. Without it IndexOf returns -1 and Substring throws.
            // A repeated key makes Add throw ArgumentException.
            Dictionary<string, string> paramsDictonary = new Dictionary<string, string>();
            foreach(string str in parameters)
            {
                var keyWord = getKeyWord(str, "=");
                var value = getValue(str, "=");

                paramsDictonary.Add(keyWord, value);
            }

            return paramsDictonary;
        }

        /// <summary>
        /// Z dlouheho retezce vytahne klicove slovo, tj.: argument=some
        /// </summary>
        /// <param name="parameter">retezec parametru</param>
        /// <param name="delimiter">delitel</param>
        /// <returns>vrati klicove slovo argumentu</returns>        
        private static string getKeyWord(string parameter, string delimiter)
        {
            string newString = parameter.Substring(0, parameter.IndexOf(delimiter));
            newString = newString.Trim();
            return newString;
        }

        /// <summary>
        /// Z dlouheho retezce vytahne value, tj. argument=value
        /// </summary>
        /// <param name="parameter">retezec parametru</param>
        /// <param name="delimiter">dlelitel</param>
        /// <returns>vrati value argumentu</returns>
        private static string getValue(string parameter, string delimiter)
        {
            // Splits at the first '=', so "a=b=c" gives the value "b=c". Example: in
            // "--argument=some" the '=' is at index 10 and the length is 15, so Substring(11, 4)
            // gives "some".
            string newString = parameter.Substring(parameter.IndexOf(delimiter) + 1, parameter.Length - parameter.IndexOf(delimiter) - 1);
            newString = newString.Trim();

            return newString;
        }
    }
}
