/*
 * Replays a stored capture file through the same frame pipeline as live capture. Open reads the
 * header, opens the StorageReader and blocks until the reader raises FileDataSourceSet. The reader
 * then pushes DataChunk events, which mStorageReader_DataReceived routes by API type to attachment
 * handling, the Zniffer 4.x/3.x byte parsers, the PTI record splitter or raw DataItems. The byte
 * parsers keep a ParserCtx and a 255-byte buffer per session id, so a frame started in one chunk
 * can finish in a later chunk of the same session.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utils;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWave.ZnifferApplication;

namespace ZWaveZniffer.Services
{
  public class FileZnifferService : ZnifferService
  {
    /// <summary>
    /// Blocks Open until the reader reports the data source as set; Open resets it when opening
    /// throws.
    /// </summary>
    private AutoResetEvent _signal = new AutoResetEvent(false);

    private Dictionary<UInt16, ParserCtx> _parserCtxsPti = new Dictionary<UInt16, ParserCtx>();
    /// <summary>
    /// Keyed by session id; GetParserCtx adds an entry on a session's first chunk, and the context
    /// returned by each parse is written back so the next chunk resumes from it.
    /// </summary>
    private Dictionary<UInt16, ParserCtx> _parserCtxsZnf = new Dictionary<UInt16, ParserCtx>();
    private Dictionary<UInt16, ParserCtx> _parserCtxsZnfNoRssi = new Dictionary<UInt16, ParserCtx>();
    private Dictionary<UInt16, ParserCtx> _parserCtxsZnfLegacy = new Dictionary<UInt16, ParserCtx>();
    private Dictionary<UInt16, ParserCtx> _parserCtxsIn = new Dictionary<UInt16, ParserCtx>();
    private Dictionary<UInt16, ParserCtx> _parserCtxsOut = new Dictionary<UInt16, ParserCtx>();

    private Dictionary<UInt16, byte[]> _parserBuffersPti = new Dictionary<UInt16, byte[]>();
    /// <summary>
    /// The 255-byte buffers are filled in place by the parse loops; as arrays they are held by
    /// reference, so unlike the contexts they need no write-back.
    /// </summary>
    private Dictionary<UInt16, byte[]> _parserBuffersZnf = new Dictionary<UInt16, byte[]>();
    private Dictionary<UInt16, byte[]> _parserBuffersZnfNoRssi = new Dictionary<UInt16, byte[]>();
    private Dictionary<UInt16, byte[]> _parserBuffersZnfLegacy = new Dictionary<UInt16, byte[]>();
    private Dictionary<UInt16, byte[]> _parserBuffersIn = new Dictionary<UInt16, byte[]>();
    private Dictionary<UInt16, byte[]> _parserBuffersOut = new Dictionary<UInt16, byte[]>();

    private StorageReader StorageReader { get; set; }

    public FileZnifferService()
    {
      this.StorageReader = new StorageReader();
      this.StorageReader.FileDataSourceReset += new EventHandler<DataSourceResetEventArgs>(this.mStorageReader_FileDataSourceReset);
      this.StorageReader.FileDataSourceSet += new EventHandler<DataSourceSetEventArgs>(this.mStorageReader_FileDataSourceSet);
      this.StorageReader.DataReceived += new EventHandler<Utils.Events.EventArgs<DataChunk>>(this.mStorageReader_DataReceived);
    }

    public override void Pause()
    {
    }

    /// <summary>
    /// The cast requires ZnifferModel.DataSource to be a FileDataSource, otherwise an
    /// InvalidCastException is thrown.
    /// </summary>
    public override void Start(System.Threading.CancellationToken cancellationToken)
    {
      base.Start(cancellationToken);

      ZnifferModel.BusyMessage = "Opening...";
      this.Open((FileDataSource)ZnifferModel.DataSource, cancellationToken);
    }

    public override void Stop()
    {
      this.StorageReader.Close();
    }

    public override void Restart()
    {
    }

    /// <summary>
    /// Data is opened only when the header is non-null; a null header returns without waiting and
    /// without a dialog. With no Range, 0 and 0 are passed as the bounds.
    /// </summary>
    public void Open(FileDataSource dataSource, System.Threading.CancellationToken cancellationToken)
    {
      try
      {
        ZnifferModel.StorageHeader = StorageReader.OpenHeader(dataSource.SourceName);

        if (ZnifferModel.StorageHeader != null)
        {
          if (dataSource.Range != null)
            this.StorageReader.Open(dataSource.SourceName, dataSource.Range.First, dataSource.Range.Second, cancellationToken);
          else
            this.StorageReader.Open(dataSource.SourceName, 0, 0, cancellationToken);

          // WaitOne has no timeout and does not watch the cancellation token; it returns once
          // mStorageReader_FileDataSourceSet sets the signal.
          this._signal.WaitOne();
        }
      }
      catch (Exception e)
      {
        // A failed open leaves no stale signal for the next open, and says why it failed.
        this._signal.Reset();
        ShowDialog(new MessageBoxViewModel { HasCancel = false }, new Utils.UI.DialogSettings { Title = "Z-Wave Zniffer", Description = e.Message, IsModal = true });
      }
    }

    /// <summary>
    /// Data, Serial and all other non-Zniffer, non-PTI, non-attachment types are shown only when
    /// the trace settings have IsAllApiTypes. Any exception is logged with its message and does not
    /// leave the handler.
    /// </summary>
    private void mStorageReader_DataReceived(object sender, Utils.Events.EventArgs<DataChunk> e)
    {
      try 
      {
        if (e.Value.ApiType == ApiTypes.Attachment)
        {
          // A null attachment matches none of the branches below and is ignored.
          StorageAttachment attachment = StorageAttachment.CreateAttachment(e.Value.GetDataBuffer());

          if (attachment != null && attachment.Type == AttachmentTypes.NetworkKeys)
          {
            var networkKey = (NetworkKeysAttachment)attachment;
            this.SecurityManager.AddSecurityKeys(networkKey.NetworkKeys);
            this.SecurityManager.AddTempSecurityKeys(networkKey.TempNetworkKeys);
          }
          else if (attachment != null && attachment.Type == AttachmentTypes.FrameComment)
          {
            var frameComment = (FrameCommentAttachment)attachment;
          } else if (attachment != null && attachment.Type == AttachmentTypes.Session)
          {
            var session = (SessionAttachment)attachment;
            // Both paths end with the latest name stored for session.Key.
            if (this.Sessions is ConcurrentDictionary<int, string> dic)
            {
              dic.AddOrUpdate(session.Key, session.Name, (key, name) =>
              {
                return session.Name;
              });
            }
            else
            {
              if (!this.Sessions.ContainsKey(session.Key))
                this.Sessions.Add(session.Key, session.Name);
              else
                this.Sessions[session.Key] = session.Name;
            }
          }
        }
        else if (e.Value.ApiType == ApiTypes.Zniffer)
        {
          byte[] tmpData = e.Value.GetDataBuffer();
          var cid = e.Value.SessionId;
          var ctx4x = GetParserCtx(cid, _parserCtxsZnf);
          var ctx3x = GetParserCtx(cid, _parserCtxsZnfLegacy);

          // first, attempt to parse as a 4.x frame
          if (ctx4x.FrameCount > 0 || ctx3x.FrameCount == 0)
          {
            ctx4x = this.ParseZniffer4xDataChunk(e.Value, tmpData, ctx4x, GetParserBuffer(cid, _parserBuffersZnf));
            this._parserCtxsZnf[cid] = ctx4x;
          }

          // if that didn't work, attempt to parse as legacy frame
          if (ctx4x.FrameCount == 0)
          {
            ctx3x = this.ParseZniffer3xDataChunk(e.Value, tmpData, ctx3x, GetParserBuffer(cid, _parserBuffersZnfLegacy));
            this._parserCtxsZnfLegacy[cid] = ctx3x;
          }
        }
        else if (e.Value.ApiType == ApiTypes.Pti || e.Value.ApiType == ApiTypes.PtiAlt)
        {
          this.ParsePtiDataChunk(e.Value.ApiType, e.Value, e.Value.GetDataBuffer());
        }
        // Live view or File view, allow raw app frame debugging for links that do not have dedicated aggregate APIs
        else if (this.ZnifferModel.TraceModel.Settings.IsAllApiTypes && e.Value.ApiType == ApiTypes.Data)
        {
          var tmpData = e.Value.GetDataBuffer();
          var cid = e.Value.SessionId;
          // Each direction has its own dictionaries: IsOutcome picks the Out ones, otherwise the
          // In ones.
          var ctxs = e.Value.IsOutcome ? _parserCtxsOut : _parserCtxsIn;
          var ctxB = e.Value.IsOutcome ? _parserBuffersOut : _parserBuffersIn;
          if (!ctxs.ContainsKey(cid)) ctxs.Add(cid, new ParserCtx());
          if (!ctxB.ContainsKey(cid)) ctxB.Add(cid, new byte[255]);
          var ctx = ctxs[cid];
          var buffer = ctxB[cid];

          if (tmpData != null && tmpData.Length > 0)
          {
            for (int i = 0; i < tmpData.Length; i++)
            {
              byte dToReplace = 0;
              ctx = BasicFrameParser.Parse(ctx, tmpData[i], i + 1 == tmpData.Length);
              // A byte is stored only while CurrentIndex is inside the buffer; past that the index
              // does not advance and dToReplace stays 0. dToReplace keeps the byte that was
              // overwritten, for GetDataItem.
              if (buffer.Length > ctx.CurrentIndex)
              {
                dToReplace = buffer[ctx.CurrentIndex];
                buffer[ctx.CurrentIndex++] = tmpData[i];
              }

              ProcessFrameReceived(BasicFrameParser.GetDataItem(e.Value.ApiType, e.Value.TimeStamp, e.Value.IsOutcome, e.Value.SessionId, ctx, dToReplace, buffer));
            }
          }
          ctxs[cid] = ctx;
        }
        // Live view or File view, allow raw serial debugging for links that have dedicated aggregate APIs
        else if (this.ZnifferModel.TraceModel.Settings.IsAllApiTypes && e.Value.ApiType == ApiTypes.Serial)
        {
          var dataItem = new DataItem();
          dataItem.ApiType = e.Value.ApiType;
          dataItem.CreatedAt = e.Value.TimeStamp;
          dataItem.SetData(e.Value.GetDataBuffer());
          dataItem.HeaderType = HeaderStore.H_OTHER;
          // Direction travels in Channel (1 outgoing, 0 incoming) and the session id in Rssi, cast
          // to byte so only the low 8 bits remain, e.g. session 300 becomes 44.
          dataItem.Channel = (byte)(e.Value.IsOutcome ? 1 : 0);
          dataItem.Rssi = (byte)e.Value.SessionId;
          ProcessFrameReceived(dataItem);
        }
        // Live view or File view, allow debugging of other apitypes
        else if (this.ZnifferModel.TraceModel.Settings.IsAllApiTypes)
        {
          var dataItem = new DataItem();
          dataItem.ApiType = e.Value.ApiType;
          dataItem.CreatedAt = e.Value.TimeStamp;
          dataItem.SetData(e.Value.GetDataBuffer());
          dataItem.HeaderType = HeaderStore.H_OTHER;
          dataItem.Channel = (byte)(e.Value.IsOutcome ? 1 : 0);
          dataItem.Rssi = (byte)e.Value.SessionId;
          ProcessFrameReceived(dataItem);
        }
      }
      catch (Exception ex)
      {
        "Read trace error: {0}"._DLOG(ex.Message);
      }
    }

    /// <summary>
    /// Splits a chunk into records laid out as '[', a length byte L at index i, L-1 more bytes, and
    /// ']' at i+L; the L-2 bytes from i+2 become the frame. Records must follow directly, with the
    /// next length at i+L+2. Example: L=5 at index 1 copies indices 3 to 5, expects ']' at 6 and
    /// '[' at 7, and reads the next length at 8. The first mismatch or overrun ends the loop.
    /// </summary>
    private void ParsePtiDataChunk(ApiTypes apiType, DataChunk dc, byte[] tmpData)
    {
      // [9B] [0F] [09] [CA][84][98][34][4D][4A][AA] [BE][FC] [C5][5D]
      // [9B] [03] [5A] [5D]
      if (tmpData != null && tmpData.Length > 4)
      {
        for (int i = 1; i > 0 && i < tmpData.Length && (i + tmpData[i] < tmpData.Length) && tmpData[i - 1] == '[' && tmpData[i + tmpData[i]] == ']'; i += (tmpData[i] + 2))
        {
          byte[] tmpDataFrame = new byte[tmpData[i] - 2];
          Array.Copy(tmpData, i + 2, tmpDataFrame, 0, tmpDataFrame.Length);

          var dataItem = PtiFrameParser.GetDataItem(dc.ApiType, dc.TimeStamp, FrameDefinition, dc.SessionId, tmpDataFrame);

          this.ProcessFrameReceived(dataItem);
        }
      }
    }

    /// <summary>
    /// One DataItem per input byte is passed to ProcessFrameReceived, not one per frame; the
    /// updated context is returned for the caller to store.
    /// </summary>
    private ParserCtx ParseZniffer4xDataChunk(DataChunk dc, byte[] data, ParserCtx parserCtx, byte[] parserBuffer)
    {
      if (data != null && data.Length > 0)
      {
        for (int i = 0; i < data.Length; i++)
        {
          byte dToReplace = 0;
          parserCtx = ZnifferFrame4xParser.Parse(parserCtx, data[i], true, i + 1 == data.Length);
          if (parserBuffer.Length > parserCtx.CurrentIndex)
          {
            dToReplace = parserBuffer[parserCtx.CurrentIndex];
            parserBuffer[parserCtx.CurrentIndex++] = data[i];
          }

          var dataItem = ZnifferFrame4xParser.GetDataItem(dc.ApiType, dc.TimeStamp, FrameDefinition, dc.IsOutcome, dc.SessionId, parserCtx, true, dToReplace, parserBuffer);
          this.ProcessFrameReceived(dataItem);
        }
      }
      return parserCtx;
    }

    /// <summary>
    /// Same loop as the 4.x version, with the legacy parser.
    /// </summary>
    private ParserCtx ParseZniffer3xDataChunk(DataChunk dc, byte[] data, ParserCtx parserCtx, byte[] parserBuffer)
    {
      if (data != null && data.Length > 0)
      {
        for (int i = 0; i < data.Length; i++)
        {
          byte dToReplace = 0;
          parserCtx = ZnifferFrame3xParser.Parse(parserCtx, data[i], i + 1 == data.Length);
          if (parserBuffer.Length > parserCtx.CurrentIndex)
          {
            dToReplace = parserBuffer[parserCtx.CurrentIndex];
            parserBuffer[parserCtx.CurrentIndex++] = data[i];
          }

          var dataItem = ZnifferFrame3xParser.GetDataItem(dc.ApiType, dc.TimeStamp, FrameDefinition, dc.IsOutcome, dc.SessionId, parserCtx, dToReplace, parserBuffer);
          this.ProcessFrameReceived(dataItem);
        }
      }
      return parserCtx;
    }

    private static ParserCtx GetParserCtx(UInt16 cid,
      Dictionary<UInt16, ParserCtx> parserCtxs)
    {
      if (!parserCtxs.ContainsKey(cid))
        parserCtxs.Add(cid, new ParserCtx());
      return parserCtxs[cid];
    }

    private static byte[] GetParserBuffer(UInt16 cid,
      Dictionary<UInt16, byte[]> parserBuffers)
    {
      if (!parserBuffers.ContainsKey(cid))
        parserBuffers.Add(cid, new byte[255]);
      return parserBuffers[cid];
    }

    /// <summary>
    /// The signal is set before the refresh, so a thread blocked in Open is released without
    /// waiting for the refresh, which runs with no cancellation.
    /// </summary>
    private void mStorageReader_FileDataSourceSet(object sender, DataSourceSetEventArgs e)
    {
      this._signal.Set();

      this.RefreshZnifferFrames(this.ZnifferModel.TraceModel, CancellationToken.None);
    }

    /// <summary>
    /// Takes the new header, resets the base parser and empties the Zniffer, In and Out contexts
    /// and buffers, the session names and the shown frames, so the next chunk of any session starts
    /// a new parse.
    /// </summary>
    private void mStorageReader_FileDataSourceReset(object sender, DataSourceResetEventArgs e)
    {
      Invoke(() =>
      {
        ZnifferModel.StorageHeader = e.StorageHeader;

        this.ResetParser();
        _parserCtxsIn.Clear();
        _parserBuffersIn.Clear();
        _parserCtxsZnf.Clear();
        _parserBuffersZnf.Clear();
        _parserCtxsZnfNoRssi.Clear();
        _parserBuffersZnfNoRssi.Clear();
        _parserCtxsZnfLegacy.Clear();
        _parserBuffersZnfLegacy.Clear();
        _parserCtxsOut.Clear();
        _parserBuffersOut.Clear();
        this.Sessions.Clear();

        ClearZnifferFrames();
      });
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.StorageReader.Close();
      }
      base.Dispose(disposing);
    }
  }
}
