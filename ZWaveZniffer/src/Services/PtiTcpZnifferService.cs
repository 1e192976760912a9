/*
 * Captures Z-Wave traffic from a TCP source. Each received chunk is first written raw to the
 * capture file, rolling over to a new file when the configured duration or size is passed. The
 * chunk is then split into bracketed frames, each typed and handed to the base service's frame
 * processing. Start creates the writer if none was assigned and opens storage before connecting,
 * and the connection is what drives receives. Pause and Stop disconnect and set the model state,
 * and Dispose releases the TCP client and the writer.
 */
using System;
using System.Threading;
using Utils;
using Utils.Events;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWave.Layers.Transport;
using ZWave.ZnifferApplication;

namespace ZWaveZniffer.Services
{
    public class PtiTcpZnifferService : ZnifferService
    {
        /// <summary>
        /// The header length is chosen by the first byte of a frame: 11 when that byte is 2, 18
        /// when it is 3.
        /// </summary>
        private const int DCH_LENGTH_VER2 = 11;
        private const int DCH_LENGTH_VER3 = 18;

        public StorageWriter StorageWriter { get; set; }

        private TcpClientTransportClient tcpClient;

        public PtiTcpZnifferService()
        {
            // Every chunk read from the socket reaches OnDataReceived through this callback.
            tcpClient = new TcpClientTransportClient(OnDataReceived);
        }

        /// <summary>
        /// Unlike Stop, this leaves port and frequency controls disabled, and the Paused state
        /// makes the next Start skip reopening storage.
        /// </summary>
        public override void Pause()
        {
            tcpClient.Disconnect();
            ZnifferModel.State = AppDocumentStates.Paused;
        }

        public override void Start(CancellationToken cancellationToken)
        {
            base.Start(cancellationToken);
            string ip = ZnifferModel.DataSource.SourceName;
            int port = 4905;
            if (ZnifferModel.DataSource.SourceName.IndexOf(':') > 0)
            {
                string[] parts = ZnifferModel.DataSource.SourceName.Split(':');
                if (parts.Length == 2)
                {
                    ip = parts[0];
                    int.TryParse(parts[1], out port);
                }
            }
            if (StorageWriter == null)
                StorageWriter = new StorageWriter();
            // Storage is opened before connecting, so a failed connect still leaves a file opened
            // and the state unchanged; a paused capture goes on in the file it has open.
            if (ZnifferModel.State != AppDocumentStates.Paused)
                StorageWriter.Open(ZnifferModel.StoragePath, ZnifferModel.StorageHeader);
            // Only a Done result moves the state to Started and locks the controls; any other
            // result leaves the state as it was.
            if (tcpClient.Connect(new SocketDataSource(ip, port)) == CommunicationStatuses.Done)
            {
                ZnifferModel.State = AppDocumentStates.Started;
                ZnifferModel.IsPortsEnabled = false;
                ZnifferModel.IsFreqsEnabled = false;
                RefreshZnifferFrames(ZnifferModel.TraceModel, CancellationToken.None);
            }
        }

        public override void Stop()
        {
            tcpClient.Disconnect();
            ZnifferModel.State = AppDocumentStates.Stopped;
            ZnifferModel.IsPortsEnabled = true;
            ZnifferModel.IsFreqsEnabled = true;
        }

        private void OnDataReceived(DataChunk dc)
        {
            // The raw chunk is tagged and stored before any parsing, so the file keeps its bytes
            // even when no frame is extracted.
            dc.ApiType = ApiTypes.PTI;
            TransportLayer_DataReceivedOrSent(this, new EventArgs<DataChunk>(dc));
            byte[] dataBuffer = dc.GetDataBuffer();
            if (dataBuffer != null && dataBuffer.Length > 4)
            {
                // Each frame is laid out as 91, length L, one skipped byte, L-2 frame bytes, then
                // 93 at i+L. For example, with 91,6,s,a,b,c,d,93 the loop copies a..d and moves i
                // from 1 to 9, which needs byte 8 to be 91. The loop ends when the next length
                // would run past the buffer or the byte before it is not 91.
                for (int i = 1; i > 0 && i < dataBuffer.Length && i + dataBuffer[i] < dataBuffer.Length && dataBuffer[i - 1] == 91; i += dataBuffer[i] + 2)
                {
                    // A wrong closing byte abandons the rest of the chunk, while frames already
                    // passed on stay processed.
                    if (dataBuffer[i + dataBuffer[i]] != 93)
                        return;
                    byte[] frame = new byte[dataBuffer[i] - 2];
                    Array.Copy(dataBuffer, i + 2, frame, 0, frame.Length);
                    int headerLength = frame[0] == 2 ? DCH_LENGTH_VER2 : frame[0] == 3 ? DCH_LENGTH_VER3 : 0;
                    var apitype = ApiTypes.MsgCommand_V1;
                    // A frame with an unknown version or no more than header plus six bytes stays
                    // MsgCommand_V1.
                    if (headerLength > 0 && frame.Length > headerLength + 6)
                    {
                        // PTI is chosen when the byte after the header is 248 with 249 six bytes
                        // from the end, or 252 with 253 five from the end. The second test accepts
                        // 248 or 252 when byte 12 is 85.
                        if ((frame[headerLength] == 248 && frame[frame.Length - 6] == 249) ||
                            (frame[headerLength] == 252 && frame[frame.Length - 5] == 253))
                        {
                            apitype = ApiTypes.PTI;
                        }
                        else if ((frame[headerLength] == 248 && frame[12] == 85) ||
                                 (frame[headerLength] == 252 && frame[12] == 85))
                        {
                            apitype = ApiTypes.PTI;
                        }
                    }

                    mStorageReader_DataReceived(this,
                        new EventArgs<DataChunk>(new DataChunk(frame, SessionId, false, apitype)));
                }
            }
            else
            {
                // Chunks of four bytes or fewer are only logged as hex and never parsed.
                StringExt._DLOG("!!" + ExtentionsExt.GetHex(dataBuffer));
            }
        }

        private void TransportLayer_DataReceivedOrSent(object sender, EventArgs<DataChunk> e)
        {
            // The file rolls over once it is older than BlockDuration minutes or larger than
            // BlockSize KiB. For example, a BlockSize of 100 splits once TotalBytes exceeds
            // 102400.
            if (CaptureSettings != null && CaptureSettings.HasValue &&
                ((CaptureSettings.HasDurationValue && (DateTime.Now - StorageWriter.CreatedAt).TotalMinutes > CaptureSettings.BlockDuration) ||
                 (CaptureSettings.HasSizeValue && StorageWriter.TotalBytes > CaptureSettings.BlockSize * 1024)))
            {
                var fileName = CaptureSettings.GetFileName();
                StringExt._DLOG("AutoSplit: {0}", fileName);
                ZnifferModel.StoragePath = fileName;
                StorageWriter.Close();
                StorageWriter.Open(fileName, ZnifferModel.StorageHeader);
                // The displayed frames are cleared through Invoke so the view matches the new
                // file.
                Invoke.Invoke(ClearZnifferFrames);
            }
            // The chunk that triggered a split is written into the new file.
            StorageWriter.Write(e.Value);
        }
        private void mStorageReader_DataReceived(object sender, EventArgs<DataChunk> e)
        {
            try
            {
                // Other API types are dropped, and any parse error is logged so the receive loop
                // keeps going.
                if (e.Value.ApiType == ApiTypes.MsgCommand_V1 ||
                    e.Value.ApiType == ApiTypes.PTI)
                {
                    ParsePtiDataChunk(e.Value.ApiType, e.Value, e.Value.GetDataBuffer());
                }
            }
            catch (Exception ex)
            {
                StringExt._DLOG("Read trace error: {0}", ex.Message);
            }
        }

        private void ParsePtiDataChunk(ApiTypes apiType, DataChunk dc, byte[] data)
        {
            if (data == null || data.Length == 0)
                return;

            var dataItem = PtiFrameParser.GetDataItem(apiType, dc.TimeStamp, FrameDefinition, dc.SessionId, data);
            base.ProcessFrameReceived(dataItem);
        }


        /// <summary>
        /// Walks up from path, returning the first ancestor-or-self joined with subPath that
        /// exists. For example, C:\a\b with keys tries C:\a\b\keys, then C:\a\keys, then C:\keys.
        /// It returns null at the root or on an empty path, and also on IO, access or argument
        /// errors.
        /// </summary>
        protected static string FindDirectory(string path, string subPath)
        {
            if (System.IO.Directory.Exists(System.IO.Path.Combine(path, subPath)))
            {
                return System.IO.Path.Combine(path, subPath);
            }
            try
            {
                if (string.IsNullOrEmpty(path) || System.IO.Directory.GetParent(path) == null)
                {
                    return null;
                }
                return FindDirectory(System.IO.Directory.GetParent(path).FullName, subPath);
            }
            catch (System.IO.IOException)
            {
                return null;
            }
            catch (System.UnauthorizedAccessException)
            {
                return null;
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The connection is dropped before disposal. StorageWriter may still be null if
                // Start never ran, hence the null check.
                tcpClient.Disconnect();
                tcpClient.Dispose();
                StorageWriter?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
