using System;
using Utils;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Dialog model for entering a network key as hex text, e.g. "0102...0F10" or "01 02 ... 10".
    /// OK is enabled only once the text gives a 16-byte key.
    /// </summary>
    public class EnterKeyViewModel : EntityBase, IDialogModel, IEnterKeyModel
    {
        private const int KeyLength = 16;
        private string _keyText;
        private byte[] _keyValue;
        private bool _isTempKey;

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }

        public EnterKeyViewModel()
        {
            OkCommand = new CommandBase((x, y) => this.Close(), p => KeyValue != null && KeyValue.Length == KeyLength);
        }

        /// <summary>
        /// Setting the text parses it into KeyValue; text that is not whole hex bytes gives null.
        /// </summary>
        public string KeyText
        {
            get { return _keyText; }
            set
            {
                _keyText = value;
                Notify("KeyText");
                KeyValue = ParseHex(value);
            }
        }

        public byte[] KeyValue
        {
            get { return _keyValue; }
            set
            {
                _keyValue = value;
                Notify("KeyValue");
            }
        }

        public bool IsTempKey
        {
            get { return _isTempKey; }
            set
            {
                _isTempKey = value;
                Notify("IsTempKey");
            }
        }

        private static byte[] ParseHex(string text)
        {
            try
            {
                return (text ?? string.Empty).GetBytes();
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
