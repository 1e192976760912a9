/*
 * Assembles a transport-service datagram payload from segments copied in at their offsets.
 */
using System;
using System.Collections.Generic;

namespace ZWaveZniffer
{
    public class TransportServiceDatagramItem : DatagramItem
    {
        public TransportServiceDatagramItem() : base()
        {
            SegmentsLineNo = new List<int>();
            SegmentsBoxes = new List<int>();
            SegmentsPosition = new List<int>();
        }
        public int DatagramSize
        {
            get;
            set;
        }

        /// <summary>
        /// Payload is allocated from the first call's size, and later sizes only update
        /// DatagramSize; a negative first size leaves Payload null. Segments that are null or do
        /// not fit are dropped: with a 10-byte buffer and a 4-byte segment, offsets 0 to 6 are
        /// copied and 7 is ignored.
        /// </summary>
        public void AddPayload(int datagramSize, int itemOffset, byte[] itemPayload)
        {
            DatagramSize = datagramSize;
            if (Payload == null)
            {
                if (DatagramSize < 0)
                {
                    return;
                }
                Payload = new byte[DatagramSize];
            }
            if (itemPayload == null || itemOffset < 0 || itemOffset > Payload.Length - itemPayload.Length)
            {
                return;
            }
            Array.Copy(itemPayload, 0, Payload, itemOffset, itemPayload.Length);
        }
    }
}
