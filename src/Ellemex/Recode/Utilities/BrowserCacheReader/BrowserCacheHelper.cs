/*
 * Extracts the Content-Type value from a raw HTTP header block, or returns an empty string for
 * null, empty or unmatched input.
 */
using System;
using System.Text.RegularExpressions;

namespace Ellemex.Recode.Utilities.BrowserCacheReader
{
    static class BrowserCacheHelper
    {
        public static String GetHeaderContentType(String header)
        {
            if (!String.IsNullOrEmpty(header))
            {
                // The name must follow a newline, carriage return or NUL, so it is not found at
                // position 0; the value runs to the next such character.
                Match headerMatch = Regex.Match(header, @"[\n\r\0]+Content-Type:\s*([^\n\r\0]+)", RegexOptions.IgnoreCase);
                if (headerMatch.Success)
                {
                    return headerMatch.Groups[1].Value;
                }
            }
            return String.Empty;
        }
    }
}
