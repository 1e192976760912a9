// Stand-in for the outside Utils library: Tools, small general helpers.
using System;
using System.Globalization;
using System.Net;

namespace Utils
{
    public static class Tools
    {
        public static DateTime CurrentDateTime
        {
            get { return DateTime.Now; }
        }

        public static string FormatStr(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>Upper-case hex without separators, e.g. "0A1BFF".</summary>
        public static string GetHex(byte[] data)
        {
            return data.GetHex();
        }

        public static bool ByteArrayEquals(byte[] a, byte[] b)
        {
            if (a == b)
                return true;
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        /// <summary>True only for a dotted-quad IPv4 address such as 192.168.1.20 (not "1" or an IPv6 address).</summary>
        public static bool TryParseIPv4(string text, out IPAddress address)
        {
            address = null;
            if (string.IsNullOrEmpty(text))
                return false;
            var parts = text.Trim().Split('.');
            if (parts.Length != 4)
                return false;
            var bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (parts[i].Length == 0 || parts[i].Length > 3 || !byte.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i]))
                    return false;
            }
            address = new IPAddress(bytes);
            return true;
        }
    }
}
