/*
 * Dialog model for opening only part of a trace file. The file is treated as three consecutive
 * slices, offset, length and padding, and their sum is the scale for mapping the From and To
 * boundaries to byte positions. Moving OffsetPart shrinks LengthPart, and growing LengthPart
 * shrinks PaddingPart, so the later boundaries stay put until a slice reaches zero. PrepareFrom
 * and PrepareTo scan the file near those positions for a timestamped frame and record its text and
 * position. OkCommand stores the found positions in Range, and OpenAllCommand stores a default
 * pair, before Close runs. FileInfo must be set before any slice changes, because the scan reads
 * it.
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using System.IO;
    using Utils;
    using Utils.UI;
    using ZWave.Layers;
    using ZWave.Enums;
    using ZWaveZniffer;
    using ZWaveZniffer.Interfaces;

    public class SelectPartialTraceViewModel : EntityBase, IDialogModel, ISelectPartialTraceModel
    {
        /// <summary>
        /// Starting LengthPart of 1024 * 1024 * 50 = 52,428,800. Positions depend only on the ratio
        /// between the slices.
        /// </summary>
        private const int InitialLength = 1024 * 1024 * 50;

        /// <summary>
        /// Byte positions from the last successful PrepareFrom and PrepareTo; both stay 0 until a
        /// scan finds a frame.
        /// </summary>
        private long _fromPosition, _toPosition;

        private string _fromTimestamp, _toTimestamp;

        private double _offsetPart, _lengthPart = InitialLength, _paddingPart;

        #region Implementation of IDialogModel

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }
        public CommandBase OpenAllCommand { get; set; }

        public SelectPartialTraceViewModel()
        {
            this.OkCommand = new CommandBase(
                (x, y) =>
                    {
                        // Uses the positions from the last successful scans; a later scan that
                        // found nothing leaves an earlier value in place.
                        this.Range = new Pair<long, long>(this._fromPosition, this._toPosition);
                        this.Close();
                    },
                null);

            this.OpenAllCommand = new CommandBase(
                (x, y) =>
                    {
                        // A default pair has both members equal to 0.
                        this.Range = new Pair<long, long>();
                        this.Close();
                    },
                null);
        }

        #endregion

        #region Implementation of ISelectPartialTraceModel

        public FileInfo FileInfo { get; set; }
        public Pair<long, long> Range { get; set; }

        public string FromTimestamp
        {
            get
            {
                return this._fromTimestamp;
            }
            set
            {
                this._fromTimestamp = value;
                this.Notify(nameof(this.FromTimestamp));
            }
        }

        public string ToTimestamp
        {
            get
            {
                return this._toTimestamp;
            }
            set
            {
                this._toTimestamp = value;
                this.Notify(nameof(this.ToTimestamp));
            }
        }

        public double OffsetPart
        {
            get
            {
                return this._offsetPart;
            }
            set
            {
                // The length shrinks by the amount the offset grows, so offset plus length stays
                // fixed. With length 100, moving the offset from 0 to 30 gives length 70; moving
                // it past the end clamps length at 0.
                double delta = this.LengthPart - (value - this._offsetPart);
                if (delta < 0) delta = 0;
                // Not through LengthPart, whose setter would hand the difference on to the padding.
                this._lengthPart = delta;
                this._offsetPart = value;
                // _lengthPart is written first because both scans read it. The From scan runs
                // before the To scan.
                this.PrepareFrom();
                this.PrepareTo();
                // LengthPart is notified here because its backing field was written directly.
                this.Notify(nameof(this.LengthPart));
                this.Notify(nameof(this.OffsetPart));
            }
        }

        public void PrepareFrom()
        {
            // pos is the offset and total is the sum of all three slices; offset 25, length 50 and
            // padding 25 ask for the point one quarter into the file.
            var dc = GetTimestampRequested(this.FileInfo, this._offsetPart, this._offsetPart + this._lengthPart + this._paddingPart);
            // When no frame is found, FromTimestamp and _fromPosition keep their previous values.
            if (dc != null)
            {
                this.FromTimestamp = "From: " + dc.TimeStamp;
                this._fromPosition = dc.Position;
            }
        }

        public double LengthPart
        {
            get
            {
                return this._lengthPart;
            }
            set
            {
                // The padding absorbs the change in length, so the sum stays fixed. With padding
                // 20, going from length 50 to 60 leaves padding 10; growth beyond the padding
                // clamps it at 0 and enlarges the total.
                double delta = this.PaddingPart - (value - this._lengthPart);
                if (delta < 0) delta = 0;
                // Going through the PaddingPart setter means the padding change is notified too.
                this.PaddingPart = delta;
                this._lengthPart = value;
                // Only the end boundary is rescanned.
                this.PrepareTo();
                this.Notify(nameof(this.LengthPart));
            }
        }

        public void PrepareTo()
        {
            // Looks for the end boundary at offset plus length over the same three-slice total.
            var dc = GetTimestampRequested(this.FileInfo, this._offsetPart + this._lengthPart, this._offsetPart + this._lengthPart + this._paddingPart);
            if (dc != null)
            {
                this.ToTimestamp = "To: " + dc.TimeStamp;
                this._toPosition = dc.Position;
            }
        }

        public double PaddingPart
        {
            get
            {
                return this._paddingPart;
            }
            set
            {
                this._paddingPart = value;
                this.Notify(nameof(this.PaddingPart));
            }
        }

        /// <summary>
        /// Maps pos / total to a byte position in the file, then walks backwards one byte at a
        /// time, trying to parse a chunk at each position. It stops at the first SendDataRequest,
        /// ReceiveDataRequest or ManagementPRO chunk with a set timestamp. It returns null if pos
        /// exceeds total or if no such chunk is found down to byte 2048.
        /// </summary>
        public static DataChunk GetTimestampRequested(FileInfo fileInfo, double pos, double total)
        {
            DataChunk dataChunk = null;
            if (pos <= total)
            {
                // For a 1,000,000-byte file, pos 30 and total 120 give byte 250,000.
                var position = (long)(fileInfo.Length * pos / total);
                // The first 2048 bytes are never probed: lower positions are raised to 2048, and
                // the backward walk stops there.
                const int reserved = 2048;
                if (position < reserved)
                {
                    position = reserved;
                }
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (var sr = new BinaryReader(new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 100)))
                {
                    for (; position >= reserved; position--)
                    {
                        sr.BaseStream.Position = position;
                        // The static previous timestamp is reset before every attempt, so no
                        // attempt inherits a timestamp left by an earlier parse.
                        DataChunk.previousTimeStamp = DateTime.MinValue;
                        DataChunk dc = DataChunk.ReadDataChunk(sr, 400);

                        if (dc != null)
                        {
                            if ((dc.ApiType == ApiTypes.SendDataRequest ||
                                 dc.ApiType == ApiTypes.ReceiveDataRequest ||
                                 dc.ApiType == ApiTypes.ManagementPRO) &&
                                dc.TimeStamp != DateTime.MinValue)
                            {
                                dataChunk = dc;
                                break;
                            }
                        }
                    }

                    sr.Close();
                }
            }

            return dataChunk;
        }

        #endregion
    }
}
