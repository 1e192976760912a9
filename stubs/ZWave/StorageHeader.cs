// Stand-in for the outside ZWave library: StorageHeader, the fixed header at the start of a trace file.
using System;
using System.IO;
using System.Text;

namespace ZWave
{
    /// <summary>
    /// Header layout (Size bytes): signature, format version (int), creation time (ticks), comment
    /// length (ushort) and up to MaxCommentLength UTF-16 characters, zero padding. Chunk records
    /// follow it.
    /// </summary>
    public class StorageHeader
    {
        internal const int Size = 2048;
        internal const int MaxCommentLength = 250;
        private const int FormatVersion = 1;
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("ZWTRACE\x1A");

        public string Comment { get; set; }

        internal byte[] ToBytes(DateTime createdAt)
        {
            var bytes = new byte[Size];
            Signature.CopyTo(bytes, 0);
            BitConverter.GetBytes(FormatVersion).CopyTo(bytes, 8);
            BitConverter.GetBytes(createdAt.Ticks).CopyTo(bytes, 12);
            var comment = this.Comment ?? string.Empty;
            if (comment.Length > MaxCommentLength)
                comment = comment.Substring(0, MaxCommentLength);
            BitConverter.GetBytes((ushort)comment.Length).CopyTo(bytes, 20);
            Encoding.Unicode.GetBytes(comment).CopyTo(bytes, 22);
            return bytes;
        }

        /// <summary>Reads the header at the stream's start; null when the stream is no trace.</summary>
        internal static StorageHeader Read(Stream stream, out DateTime createdAt)
        {
            createdAt = DateTime.MinValue;
            var bytes = new byte[Size];
            stream.Position = 0;
            int read = 0, n;
            while (read < Size && (n = stream.Read(bytes, read, Size - read)) > 0)
                read += n;
            if (read < Size)
                return null;
            for (int i = 0; i < Signature.Length; i++)
                if (bytes[i] != Signature[i])
                    return null;
            int commentLength = BitConverter.ToUInt16(bytes, 20);
            long ticks = BitConverter.ToInt64(bytes, 12);
            if (commentLength > MaxCommentLength || ticks < 0 || ticks > DateTime.MaxValue.Ticks)
                return null;
            createdAt = new DateTime(ticks);
            return new StorageHeader { Comment = Encoding.Unicode.GetString(bytes, 22, commentLength * 2) };
        }
    }
}
