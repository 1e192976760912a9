// Stand-in for the outside Utils library: CaptureSettings, splitting a capture into files by size or time.
using System;
using System.IO;

namespace Utils.UI
{
    /// <summary>
    /// Kept with XmlSerializer inside the UI status object: the public read/write properties are the stored ones.
    /// </summary>
    public class CaptureSettings : EntityBase
    {
        private bool _isEnabled;
        private string _fileName;
        private int _blockSize;
        private int _blockDuration;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; Notify(nameof(IsEnabled)); }
        }

        /// <summary>Path of the capture file; split files are named after it.</summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; Notify(nameof(FileName)); }
        }

        /// <summary>Largest size of one file in KB; 0 for no size limit.</summary>
        public int BlockSize
        {
            get { return _blockSize; }
            set { _blockSize = value; Notify(nameof(BlockSize)); }
        }

        /// <summary>Longest duration of one file in minutes; 0 for no time limit.</summary>
        public int BlockDuration
        {
            get { return _blockDuration; }
            set { _blockDuration = value; Notify(nameof(BlockDuration)); }
        }

        public bool HasSizeValue
        {
            get { return BlockSize > 0; }
        }

        public bool HasDurationValue
        {
            get { return BlockDuration > 0; }
        }

        /// <summary>Splitting is on: enabled, with a file name and at least one limit.</summary>
        public bool HasValue
        {
            get { return IsEnabled && !string.IsNullOrEmpty(FileName) && (HasSizeValue || HasDurationValue); }
        }

        /// <summary>
        /// Name of the next split file: FileName with the current time added, e.g. trace_20240131_120000.zlf,
        /// and a counter when that file already exists.
        /// </summary>
        public string GetFileName()
        {
            var dir = Path.GetDirectoryName(FileName) ?? "";
            var name = Path.GetFileNameWithoutExtension(FileName);
            var ext = Path.GetExtension(FileName);
            if (string.IsNullOrEmpty(ext))
                ext = ".zlf";
            var stem = Path.Combine(dir, name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            var result = stem + ext;
            for (int i = 1; File.Exists(result); i++)
                result = stem + "_" + i + ext;
            return result;
        }
    }
}
