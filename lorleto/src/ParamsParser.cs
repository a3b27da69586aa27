using System;
using System.Collections.Generic;

namespace lorleto
{
    static class ParamsParser
    {
        public static Dictionary<string, string> getParamsDictionary(string[] parameters)
        {
            Dictionary<string, string> paramsDictionary = new Dictionary<string, string>();

            string word;
            string key;
            string value;

            string delimiter = "=";

            foreach (var param in parameters)
            {
                word = param;
                // Parameters without '=' are ignored.
                if (word.IndexOf(delimiter) < 0)
                    continue;
                key = getKeyWord(word, delimiter);
                value = getValue(word, delimiter);
                // A later duplicate key overwrites the earlier one. "=x" gives the empty key.
                paramsDictionary[key] = value;
            }

            return paramsDictionary;
        }

        private static string getKeyWord(string parameter, string delimiter)
        {
            // Splits at the first '=', so the value may contain further '=' characters.
            string key = parameter.Substring(0, parameter.IndexOf(delimiter));
            key = key.Trim();
            return key;
        }

        private static string getValue(string parameter, string delimiter)
        {
            string val = parameter.Substring(parameter.IndexOf(delimiter) + 1, parameter.Length - parameter.IndexOf(delimiter) - 1);
            val = val.Trim();
            return val;
        }
    }
}
