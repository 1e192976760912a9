// Stand-in for the outside ZWave library: the S2 SPAN (nonce state) a frame belongs to.
namespace ZWave.ZnifferApplication
{
    public class SpanRecord
    {
        public SpanRecord(int syncId, byte[] receiverValue, byte[] senderValue)
        {
            SyncId = syncId;
            ReceiverValue = receiverValue;
            SenderValue = senderValue;
        }

        /// <summary>Numbers the SPANs, so frames of one SPAN thread can be highlighted together.</summary>
        public int SyncId { get; private set; }
        public byte[] ReceiverValue { get; private set; }
        public byte[] SenderValue { get; private set; }
    }
}
