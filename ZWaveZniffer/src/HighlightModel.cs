/*
 * Holds the criteria used to highlight trace frames. Each criterion pairs a value with a Has flag
 * saying whether it is active, and ToString renders the active ones as a one-line summary. Every
 * setter reports changes through one parameterless callback given at construction, so a listener
 * learns that something changed but not what. A value change notifies only while its flag is set,
 * but a flag change always notifies, so editing an inactive criterion stays silent until it is
 * switched on. HomeId and ItemIndex never appear in ToString, and HomeId's setter does not notify.
 */
using System;
using System.Linq;
using System.Text;

namespace ZWaveZniffer
{
    public class HighlightModel
    {
        private int _sequenceNumber;
        private bool _hasSequenceNumber;
        private int _spanThread;
        private bool _hasSpanThreadId;
        private ushort _sourceId;
        private bool _hasSourceId;
        private ushort _destinationId;
        private bool _hasDestinationId;
        private bool _hasSourceDestinationId;
        private byte _cmdClassId;
        private bool _hasCmdClassId;
        private byte _cmdId;
        private bool _hasCmdId;
        private int[] _lineNo;
        private bool _hasLineNo;
        private int _itemIndex;
        private bool _hasItemIndex;
        /// <summary>
        /// Invoked with no arguments on each reported change. It may be null, in which case the
        /// setters only store values.
        /// </summary>
        private readonly Action _notifyCallback;

        /// <summary>
        /// Example: with HasSequenceNumber false, setting 5 and then 7 stores 7 without a callback.
        /// With it true, setting 7 again stays silent and setting 8 notifies once.
        /// </summary>
        public int SequenceNumber
        {
            get { return _sequenceNumber; }
            set
            {
                var old = _sequenceNumber;
                _sequenceNumber = value;
                if (_notifyCallback != null && _hasSequenceNumber && old != value)
                {
                    _notifyCallback();
                }
            }
        }

        /// <summary>
        /// 4Byte value uniquely identifying a Z-Wave network
        /// </summary>
        public byte[] HomeId { get; set; }
        /// <summary>
        /// Notifies on every actual flip in either direction, so turning a criterion off also
        /// refreshes listeners.
        /// </summary>
        public bool HasSequenceNumber
        {
            get { return _hasSequenceNumber; }
            set
            {
                var old = _hasSequenceNumber;
                _hasSequenceNumber = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        /// <summary>
        /// Backed by _spanThread and printed as "Span:" in ToString.
        /// </summary>
        public int SpanThreadId
        {
            get { return _spanThread; }
            set
            {
                var old = _spanThread;
                _spanThread = value;
                if (_notifyCallback != null && _hasSpanThreadId && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public bool HasSpanThreadId
        {
            get { return _hasSpanThreadId; }
            set
            {
                var old = _hasSpanThreadId;
                _hasSpanThreadId = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        /// <summary>
        /// Node ids are ushort values and are printed in decimal.
        /// </summary>
        public ushort SourceId
        {
            get { return _sourceId; }
            set
            {
                var old = _sourceId;
                _sourceId = value;
                if (_notifyCallback != null && _hasSourceId && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public bool HasSourceId
        {
            get { return _hasSourceId; }
            set
            {
                var old = _hasSourceId;
                _hasSourceId = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public ushort DestinationId
        {
            get { return _destinationId; }
            set
            {
                var old = _destinationId;
                _destinationId = value;
                if (_notifyCallback != null && _hasDestinationId && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public bool HasDestinationId
        {
            get { return _hasDestinationId; }
            set
            {
                var old = _hasDestinationId;
                _hasDestinationId = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        /// <summary>
        /// Has no value of its own. When set, ToString prints source and destination together
        /// instead of using HasSourceId and HasDestinationId, but this flag alone does not make
        /// ToString non-empty.
        /// </summary>
        public bool HasSourceDestinationId
        {
            get { return _hasSourceDestinationId; }
            set
            {
                var old = _hasSourceDestinationId;
                _hasSourceDestinationId = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public byte CmdClassId
        {
            get { return _cmdClassId; }
            set
            {
                var old = _cmdClassId;
                _cmdClassId = value;
                if (_notifyCallback != null && _hasCmdClassId && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public bool HasCmdClassId
        {
            get { return _hasCmdClassId; }
            set
            {
                var old = _hasCmdClassId;
                _hasCmdClassId = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public byte CmdId
        {
            get { return _cmdId; }
            set
            {
                var old = _cmdId;
                _cmdId = value;
                if (_notifyCallback != null && _hasCmdId && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public bool HasCmdId
        {
            get { return _hasCmdId; }
            set
            {
                var old = _hasCmdId;
                _hasCmdId = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        /// <summary>
        /// The change test compares array references. Assigning a new array with the same numbers
        /// still notifies, while editing elements of the current array in place does not.
        /// </summary>
        public int[] LineNo
        {
            get { return _lineNo; }
            set
            {
                var old = _lineNo;
                _lineNo = value;
                if (_notifyCallback != null && _hasLineNo && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public bool HasLineNo
        {
            get { return _hasLineNo; }
            set
            {
                var old = _hasLineNo;
                _hasLineNo = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        /// <summary>
        /// Stored and notified like the other criteria but not rendered by ToString.
        /// </summary>
        public int ItemIndex
        {
            get { return _itemIndex; }
            set
            {
                var old = _itemIndex;
                _itemIndex = value;
                if (_notifyCallback != null && _hasItemIndex && old != value)
                {
                    _notifyCallback();
                }
            }
        }
        public bool HasItemIndex
        {
            get { return _hasItemIndex; }
            set
            {
                var old = _hasItemIndex;
                _hasItemIndex = value;
                if (_notifyCallback != null && old != value)
                {
                    _notifyCallback();
                }
            }
        }

        /// <summary>
        /// Private so that callers must go through the callback constructor; passing null there is
        /// still accepted.
        /// </summary>
        private HighlightModel()
        {
        }

        /// <summary>
        /// The callback is fixed here and cannot be replaced afterwards.
        /// </summary>
        public HighlightModel(Action notifyCallback) : this()
        {
            _notifyCallback = notifyCallback;
        }

        /// <summary>
        /// Active criteria are appended in a fixed order: line numbers, sequence number, source and
        /// destination, command class, command, span. Each part ends with "; ".
        /// </summary>
        public override string ToString()
        {
            // Returns an empty string unless one of these seven flags is set.
            // HasSourceDestinationId or HasItemIndex on their own leave the result empty.
            if (HasLineNo || HasSequenceNumber || HasSourceId || HasDestinationId || HasCmdClassId || HasCmdId || HasSpanThreadId)
            {
                var builder = new StringBuilder();
                if (HasLineNo)
                {
                    if (LineNo != null && LineNo.Length > 0)
                    {
                        // Only the first three line numbers are listed. Example: {4, 9, 12, 20,
                        // 31} gives "LineNo:4,9,12 and 2 more; ", while {7} gives "LineNo:7; ".
                        if (LineNo.Length > 3)
                        {
                            builder.Append(string.Format("LineNo:{0} and {1} more; ",
                                LineNo.Take(3).Select(x => x.ToString()).Aggregate((a, b) => a + "," + b),
                                LineNo.Length - 3));
                        }
                        else
                        {
                            builder.Append("LineNo:" + LineNo.Select(x => x.ToString()).Aggregate((a, b) => a + "," + b) + "; ");
                        }
                    }
                    else
                    {
                        // An active flag with a null or empty array still prints a placeholder, so
                        // the criterion stays visible.
                        builder.Append("LineNo:N/A; ");
                    }
                }
                if (HasSequenceNumber)
                {
                    builder.Append(string.Format("SeqNo:{0}; ", SequenceNumber));
                }
                if (HasSourceDestinationId)
                {
                    // Example: SourceId 2 and DestinationId 5 give "Src:2,5;  Dst:2,5; ", with two
                    // spaces before Dst.
                    builder.Append(string.Format("Src:{0},{1};  Dst:{2},{3}; ", SourceId, DestinationId, SourceId, DestinationId));
                }
                else
                {
                    if (HasSourceId)
                    {
                        builder.Append(string.Format("Src:{0}; ", SourceId));
                    }
                    if (HasDestinationId)
                    {
                        builder.Append(string.Format("Dst:{0}; ", DestinationId));
                    }
                }
                if (HasCmdClassId)
                {
                    // Ids are printed as two-digit uppercase hex, so 10 prints as "CmdClass:0x0A;
                    // ".
                    builder.Append("CmdClass:0x" + CmdClassId.ToString("X2") + "; ");
                }
                if (HasCmdId)
                {
                    builder.Append("Cmd:0x" + CmdId.ToString("X2") + "; ");
                }
                if (HasSpanThreadId)
                {
                    builder.Append(string.Format("Span:{0}; ", SpanThreadId));
                }
                return builder.ToString();
            }
            else
            {
                return "";
            }
        }
    }
}
