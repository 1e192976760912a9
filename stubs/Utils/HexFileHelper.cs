// Stand-in for the outside Utils library: HexFileHelper, an Intel HEX reader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Utils
{
    public static class HexFileHelper
    {
        /// <summary>
        /// Reads Intel HEX text (records 00 data, 01 end of file, 02 extended segment address, 04 extended linear
        /// address; 03/05 start addresses are skipped) into a memory image from address 0 up to the last data byte,
        /// with the gaps set to blankValue. Empty text gives an empty image. A bad record throws FormatException.
        /// </summary>
        public static byte[] ReadIntelHexData(string hexText, byte blankValue)
        {
            var chunks = new List<KeyValuePair<int, byte[]>>();
            int baseAddress = 0;
            int end = 0;
            using (var reader = new StringReader(hexText ?? ""))
            {
                string line;
                int lineNo = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNo++;
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    var record = ParseRecord(line, lineNo);
                    int length = record[0];
                    int offset = (record[1] << 8) | record[2];
                    byte type = record[3];
                    if (type == 0x00)
                    {
                        var data = new byte[length];
                        Array.Copy(record, 4, data, 0, length);
                        int address = baseAddress + offset;
                        chunks.Add(new KeyValuePair<int, byte[]>(address, data));
                        end = Math.Max(end, address + length);
                    }
                    else if (type == 0x01)
                    {
                        break;
                    }
                    else if (type == 0x02 || type == 0x04)
                    {
                        if (length != 2)
                            throw new FormatException("Intel HEX line " + lineNo + ": bad address record.");
                        int value = (record[4] << 8) | record[5];
                        baseAddress = type == 0x02 ? value << 4 : value << 16;
                    }
                    else if (type != 0x03 && type != 0x05)
                    {
                        throw new FormatException("Intel HEX line " + lineNo + ": unknown record type " + type + ".");
                    }
                }
            }

            var image = new byte[end];
            for (int i = 0; i < image.Length; i++)
                image[i] = blankValue;
            foreach (var chunk in chunks)
                Array.Copy(chunk.Value, 0, image, chunk.Key, chunk.Value.Length);
            return image;
        }

        /// <summary>
        /// The first size bytes of the image. With padToSize a shorter image is filled up to size with blankValue;
        /// without it a shorter image is returned as it is.
        /// </summary>
        public static byte[] GetBytes(byte[] hexData, int size, byte blankValue, bool padToSize)
        {
            int length = padToSize ? size : Math.Min(size, hexData.Length);
            var result = new byte[length];
            for (int i = 0; i < length; i++)
                result[i] = i < hexData.Length ? hexData[i] : blankValue;
            return result;
        }

        /// <summary>Bytes of one ":LLAAAATT..CC" line: length, address (2), type, data, checksum (checked).</summary>
        private static byte[] ParseRecord(string line, int lineNo)
        {
            if (line[0] != ':' || line.Length < 11 || (line.Length - 1) % 2 != 0)
                throw new FormatException("Intel HEX line " + lineNo + ": not a record.");
            var bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    throw new FormatException("Intel HEX line " + lineNo + ": not hex.");
            }
            if (bytes.Length != bytes[0] + 5)
                throw new FormatException("Intel HEX line " + lineNo + ": wrong length.");
            byte sum = 0;
            foreach (var b in bytes)
                sum += b;
            if (sum != 0)
                throw new FormatException("Intel HEX line " + lineNo + ": wrong checksum.");
            return bytes;
        }
    }
}
