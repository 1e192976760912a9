/*
 * Small view-model and data types used by the sniffer UI. A generic selectable wrapper and a
 * comment dialog model raise change notifications for binding, and the dialog's OK command only
 * calls the Close action its host assigns. A debug settings object is saved to and loaded from
 * XML, and serializer failures are logged rather than thrown. A text tree type and a
 * captured-datagram record carry frame data, and the datagram's detail tree is produced on demand
 * by subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using Utils.UI;
using ZWave;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class SelectableItem<T> : EntityBase
    {
        public T Item { get; set; }
        private bool _isSelected = false;
        public bool IsSelected { get { return this._isSelected; } set { this._isSelected = value; Notify(() => IsSelected); } }
        public SelectableItem(T item)
            : base()
        {
            this.Item = item;
        }
    }
    #region TraceCommentViewModel

    public class TraceCommentViewModel : EntityBase, ZWaveZniffer.Interfaces.IDialogModel, ZWaveZniffer.Interfaces.ITraceCommentModel
    {
        public Action Close { get; set; }
        public CommandBase OkCommand { get; set; }
        private string _text;
        public TraceCommentViewModel()
            : base()
        {
            // Close must be assigned by whoever shows the dialog before OK is pressed, because an
            // unassigned Close throws a NullReferenceException here.
            OkCommand = new CommandBase((x, y) => { this.Close(); }, null);
        }

        #region ITraceCommentModel Members

        public string Text { get { return this._text; } set { this._text = value; RaisePropertyChanged("Text"); } }

        #endregion
    }

    #endregion //TraceCommentViewModel
    #region DebugModel

    public class DebugModelObject : IDebugModel
    {
        [System.Xml.Serialization.XmlAttribute()]
        public bool DebugDisabled { get; set; }

        [System.Xml.Serialization.XmlAttribute()]
        public bool FirmwareUpdateStressTestStopOnError { get; set; }

        /// <summary>
        /// Serialized as a hexBinary attribute, so the byte array appears as a string of hex
        /// digits, two per byte.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "hexBinary")]
        public byte[] WriteFlashSectorCommandStopOnBadResponseInSectorsBigEndian { get; set; }

        internal void Save(string fileName)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(DebugModelObject));
            var settings = new System.Xml.XmlWriterSettings() { Indent = true, NewLineChars = Environment.NewLine };
            var ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding the
            // default xsi and xsd namespace declarations to the root element.
            ns.Add(string.Empty, string.Empty);
            // The writer is created before the try block, so a failure to create the file
            // propagates to the caller; only serialization errors are caught below.
            var writer = System.Xml.XmlWriter.Create(fileName, settings);
            try
            {
                serializer.Serialize(writer, this, ns);
            }
            catch (System.InvalidOperationException ex)
            {
                // A serialization error is logged and swallowed, so the caller gets no exception
                // and the file may be left partly written.
                ex.Message._EXLOG();
            }
            finally
            {
                writer.Close();
            }
        }

        public static DebugModelObject Open(string fileName)
        {
            DebugModelObject data = null;
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(DebugModelObject));
            var reader = System.Xml.XmlReader.Create(fileName);
            try
            {
                data = (DebugModelObject)serializer.Deserialize(reader);
            }
            catch (System.InvalidOperationException ex)
            {
                // On an InvalidOperationException during deserialization the error is logged and
                // null is returned, so callers must handle a null result.
                ex.Message._EXLOG();
            }
            finally
            {
                reader.Close();
            }
            return data;
        }

    }

    #endregion //DebugModel
    #region DetailsItem

    public class DetailsItem
    {
        public string Text { get; set; }
        public List<DetailsItem> Childs { get; set; }
        public DetailsItem()
        {
            // Both constructors start with an empty child list, so callers can add children
            // without a null check.
            this.Childs = new List<DetailsItem>();
        }
        public DetailsItem(string text)
        {
            this.Text = text;
            this.Childs = new List<DetailsItem>();
        }
    }

    #endregion //DetailsItem
    #region DatagramItem

    public class DatagramItem
    {
        public string ItemKey { get; set; }
        public long LineNo { get; set; }
        public DateTime Timestamp { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string Data { get; set; }
        public byte[] Payload { get; set; }
        public byte[] HomeId { get; set; }
        public byte SourceId { get; set; }
        public byte[] DestinationIds { get; set; }
        public List<int> SegmentsLineNo { get; set; }
        public List<int> SegmentsPosition { get; set; }
        public List<int> SegmentsBoxes { get; set; }
        public bool IsCompleted { get; set; }
        /// <summary>
        /// This is recomputed on every read by calling GetDetails; the base class returns null, so
        /// only an overriding subclass yields a tree.
        /// </summary>
        public List<DetailsItem> Details { get { return this.GetDetails(); } }
        protected virtual List<DetailsItem> GetDetails()
        {
            return null;
        }

    }

    #endregion //DatagramItem
}
