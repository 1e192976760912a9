// Stand-in for the outside ZWave library: the attachments a trace file stores as chunks of ApiType Attachment.
using System;
using System.Collections.Generic;
using System.IO;

namespace ZWave.Layers
{
    /// <summary>
    /// An attachment's bytes are its AttachmentTypes value followed by what the subclass writes.
    /// </summary>
    public abstract class StorageAttachment
    {
        protected StorageAttachment(AttachmentTypes type)
        {
            this.Type = type;
        }

        public AttachmentTypes Type { get; private set; }

        /// <summary>The bytes stored in the attachment chunk.</summary>
        internal byte[] GetData()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)this.Type);
                this.WriteBody(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        protected abstract void WriteBody(BinaryWriter writer);
        protected abstract void ReadBody(BinaryReader reader);

        /// <summary>Rebuilds the attachment stored in data; null for an unknown type or broken data.</summary>
        public static StorageAttachment CreateAttachment(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            StorageAttachment attachment;
            switch ((AttachmentTypes)data[0])
            {
                case AttachmentTypes.NetworkKeys:
                    attachment = new NetworkKeysAttachment();
                    break;
                case AttachmentTypes.Session:
                    attachment = new SessionAttachment();
                    break;
                case AttachmentTypes.FrameComment:
                    attachment = new FrameCommentAttachment();
                    break;
                default:
                    return null;
            }
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data, 1, data.Length - 1)))
                    attachment.ReadBody(reader);
            }
            catch (EndOfStreamException)
            {
                return null;
            }
            return attachment;
        }
    }

    /// <summary>Network keys (and temporary keys) to decrypt the trace with.</summary>
    public class NetworkKeysAttachment : StorageAttachment
    {
        public NetworkKeysAttachment()
            : base(AttachmentTypes.NetworkKeys)
        {
            this.NetworkKeys = new List<byte[]>();
            this.TempNetworkKeys = new List<byte[]>();
        }

        public NetworkKeysAttachment(List<byte[]> networkKeys, List<byte[]> tempNetworkKeys)
            : base(AttachmentTypes.NetworkKeys)
        {
            this.NetworkKeys = networkKeys;
            this.TempNetworkKeys = tempNetworkKeys;
        }

        public List<byte[]> NetworkKeys { get; private set; }
        public List<byte[]> TempNetworkKeys { get; private set; }

        protected override void WriteBody(BinaryWriter writer)
        {
            WriteKeys(writer, this.NetworkKeys);
            WriteKeys(writer, this.TempNetworkKeys);
        }

        protected override void ReadBody(BinaryReader reader)
        {
            ReadKeys(reader, this.NetworkKeys);
            ReadKeys(reader, this.TempNetworkKeys);
        }

        private static void WriteKeys(BinaryWriter writer, List<byte[]> keys)
        {
            writer.Write((ushort)keys.Count);
            foreach (var key in keys)
            {
                writer.Write((byte)key.Length);
                writer.Write(key);
            }
        }

        private static void ReadKeys(BinaryReader reader, List<byte[]> keys)
        {
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                int length = reader.ReadByte();
                var key = reader.ReadBytes(length);
                if (key.Length < length)
                    throw new EndOfStreamException();
                keys.Add(key);
            }
        }
    }

    /// <summary>The name of a capture session (session id → name).</summary>
    public class SessionAttachment : StorageAttachment
    {
        public SessionAttachment()
            : base(AttachmentTypes.Session)
        {
        }

        public int Key { get; private set; }
        public string Name { get; private set; }

        protected override void WriteBody(BinaryWriter writer)
        {
            writer.Write(this.Key);
            writer.Write(this.Name ?? string.Empty);
        }

        protected override void ReadBody(BinaryReader reader)
        {
            this.Key = reader.ReadInt32();
            this.Name = reader.ReadString();
        }
    }

    /// <summary>A comment on one frame (frame line number → comment).</summary>
    public class FrameCommentAttachment : StorageAttachment
    {
        public FrameCommentAttachment()
            : base(AttachmentTypes.FrameComment)
        {
        }

        public int LineNo { get; private set; }
        public string Comment { get; private set; }

        protected override void WriteBody(BinaryWriter writer)
        {
            writer.Write(this.LineNo);
            writer.Write(this.Comment ?? string.Empty);
        }

        protected override void ReadBody(BinaryReader reader)
        {
            this.LineNo = reader.ReadInt32();
            this.Comment = reader.ReadString();
        }
    }
}
