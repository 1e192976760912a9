/*
 * Bindable holder for the selected frame's details, where each property setter stores its value
 * and raises a change notification every time. Reset puts all eight properties back to their
 * starting values, so one instance can be reused as the selection moves from frame to frame.
 */
using Utils.UI;
using ZWave.Xml.Application;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Details of the selected frame: its command classes and, for encrypted frames, what
    /// decryption gave.
    /// </summary>
    public class ZnifferFrameViewModel : EntityBase, IZnifferFrameModel
    {
        /// <summary>
        /// Reset restores the caption to this constant rather than null, matching the field's
        /// starting value.
        /// </summary>
        private const string DefaultDecryptedInfoCaption = "Decrypted";

        private bool _isDecrypted;
        private string _errorMessage;
        private bool _hasEncryptedContent;
        private StringFamilyTree[] _decryptedInfo;
        private string _decryptedInfoCaption = DefaultDecryptedInfoCaption;
        private DataItem _dataItem;
        private CommandClassValue[] _commandClassObjects;
        /// <summary>
        /// Stored next to CommandClassObjects; this class only holds both arrays and neither reads
        /// nor fills them.
        /// </summary>
        private CommandClassValue[] _commandClassOriObjects;

        /// <summary>
        /// Setters here notify even when the new value equals the old one.
        /// </summary>
        public bool IsDecrypted
        {
            get { return _isDecrypted; }
            set
            {
                _isDecrypted = value;
                Notify("IsDecrypted");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                Notify("ErrorMessage");
            }
        }

        public bool HasEncryptedContent
        {
            get { return _hasEncryptedContent; }
            set
            {
                _hasEncryptedContent = value;
                Notify("HasEncryptedContent");
            }
        }

        public StringFamilyTree[] DecryptedInfo
        {
            get { return _decryptedInfo; }
            set
            {
                _decryptedInfo = value;
                Notify("DecryptedInfo");
            }
        }

        public string DecryptedInfoCaption
        {
            get { return _decryptedInfoCaption; }
            set
            {
                _decryptedInfoCaption = value;
                Notify("DecryptedInfoCaption");
            }
        }

        public DataItem DataItem
        {
            get { return _dataItem; }
            set
            {
                _dataItem = value;
                Notify("DataItem");
            }
        }

        public CommandClassValue[] CommandClassObjects
        {
            get { return _commandClassObjects; }
            set
            {
                _commandClassObjects = value;
                Notify("CommandClassObjects");
            }
        }

        public CommandClassValue[] CommandClassOriObjects
        {
            get { return _commandClassOriObjects; }
            set
            {
                _commandClassOriObjects = value;
                Notify("CommandClassOriObjects");
            }
        }

        /// <summary>
        /// Works through the setters, so a bound view is told about all eight values;
        /// DecryptedInfoCaption returns to the default constant, every other property to false or
        /// null.
        /// </summary>
        public void Reset()
        {
            IsDecrypted = false;
            ErrorMessage = null;
            HasEncryptedContent = false;
            DecryptedInfo = null;
            DecryptedInfoCaption = DefaultDecryptedInfoCaption;
            DataItem = null;
            CommandClassObjects = null;
            CommandClassOriObjects = null;
        }
    }
}
