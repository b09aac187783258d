/*
 * String extension methods: one title-cases text in the current culture, the other turns a host
 * name or IP address into an http URL, resolving it through DNS and bracketing IPv6 literals.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace De.Lantavo.DorrelorStatus
{
    public static class StringHelpers
    {
        public static string TitleCase(this string input)
        {
            // Null and empty input both give an empty string, so callers never get null back.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Lowercasing first lets all-caps text be title-cased too, e.g. "DORRELOR PRINTER" becomes
            // "Dorrelor Printer", because ToTitleCase leaves all-caps words alone.
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input.ToLower(CultureInfo.InvariantCulture));
        }

        public static string ToIpVersionDependentUrl(this string input)
        {
            string retString = string.Empty;

            if (!string.IsNullOrEmpty(input))
            {
                try
                {
                    // Blocking DNS lookup; for an address literal it tries a reverse lookup, and
                    // if that fails, the catch below returns an empty string.
                    IPHostEntry ipHostEntry = Dns.GetHostEntry(input);
                    if (!string.IsNullOrEmpty(ipHostEntry?.HostName))
                    {
                        retString = @"http://" + ipHostEntry.HostName;
                    }
                    else
                    {
                        // Reached only when the lookup gave no name; IPAddress.Parse throws on
                        // anything that is not an address literal.
                        if (IPAddress.Parse(input).AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            retString = @"http://[" + input + "]";
                        }
                        else
                        {
                            retString = @"http://" + input;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any DNS or parsing failure gives an empty string instead of an exception.
                    retString = string.Empty;
                }
            }

            return retString;
        }
    }
}
