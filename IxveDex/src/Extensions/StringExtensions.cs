namespace IxveDex.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text after the first start up to the next end, or to the string's end when no end
        /// follows (Mono writes subjects as "O=..., CN=..."); empty when start is absent.
        /// </summary>
        public static string Between(this string value, string start, string end)
        {
            int from = value.IndexOf(start);
            if (from < 0)
            {
                return "";
            }
            from += start.Length;
            int to = value.IndexOf(end, from);
            return to < 0 ? value.Substring(from) : value.Substring(from, to - from);
        }
    }
}
