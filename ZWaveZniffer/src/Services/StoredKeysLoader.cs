/*
 * Reads security keys from every file directly inside a folder and registers each with the shared
 * SecurityManager. Each line holds semicolon-separated fields, and the second field is a hex
 * string turned into key bytes. A missing or empty folder is ignored.
 */
using System;
using System.IO;
using System.Linq;
using Utils;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer.Services
{
    public class StoredKeysLoader : IStoredKeysLoader
    {
        private SecurityManager _securityManager;

        public StoredKeysLoader(SecurityManager securityManager)
        {
            _securityManager = securityManager;
        }

        public void LoadKeys(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;
            DirectoryInfo directory = new DirectoryInfo(path);
            FileInfo[] keysFilesInfo = directory.GetFiles();

            foreach (var keyFileInfo in keysFilesInfo)
            {
                // This name is computed but takes no part in loading.
                var keyFileInfoName = new FileInfo(keyFileInfo.Name).Name.Split('.')[0];
                try
                {
                    string[] lines = File.ReadAllLines(keyFileInfo.FullName);
                    foreach (string line in lines)
                    {
                        var splittedKey = line.Split(';');
                        string strKey = splittedKey[1];
                        // Hex digits are read in pairs, so "0A1B" becomes bytes 0x0A, 0x1B.
                        byte[] bytes = Enumerable.Range(0, strKey.Length)
                            .Where(x => x % 2 == 0)
                            .Select(x => Convert.ToByte(strKey.Substring(x, 2), 16))
                            .ToArray();
                        _securityManager.AddNewSecurityKey(bytes);
                    }
                }
                catch (Exception e)
                {
                    // A line without a second field or with bad hex ends that file. Keys added
                    // before the failing line stay registered, and later files still load.
                    StringExt._DLOG(e.Message);
                }
            }
        }
    }
}
