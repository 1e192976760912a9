// Stand-in for the outside Utils library: ExtentionsExt, hex and collection extension methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Utils
{
    public static class ExtentionsExt
    {
        /// <summary>Two upper-case hex digits, e.g. "0A".</summary>
        public static string GetHex(this byte value)
        {
            return value.ToString("X2");
        }

        /// <summary>Upper-case hex, e.g. "0A1BFF", or "0A 1B FF" with spaces.</summary>
        public static string GetHex(this IEnumerable<byte> data, bool withSpaces = false)
        {
            var sb = new StringBuilder();
            foreach (var b in data)
            {
                if (withSpaces && sb.Length > 0)
                    sb.Append(' ');
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>Reads hex text such as "0A1BFF" or "0a 1b ff" (white space is ignored) into bytes.</summary>
        public static byte[] GetBytes(this string hex)
        {
            var digits = new StringBuilder(hex.Length);
            foreach (var c in hex)
            {
                if (!char.IsWhiteSpace(c))
                    digits.Append(c);
            }
            if (digits.Length % 2 != 0)
                throw new FormatException("Hex text must have two digits per byte.");
            var result = new byte[digits.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = byte.Parse(digits.ToString(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return result;
        }

        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            foreach (var item in items)
                target.Add(item);
        }
    }
}
