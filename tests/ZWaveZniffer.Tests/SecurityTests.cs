/*
 * Tests that an S0 network key lets the zniffer service decrypt a selected encapsulated frame. The
 * key can be typed into the decrypt dialog, loaded from a folder of key files, or passed as a
 * command parameter, and the test also checks that the key reaches a saved trace. S0Trace builds
 * the two-frame trace itself, encrypting and authenticating a known plaintext with keys derived
 * from the network key by AES, so every assertion knows the content it should see. EnterKey and
 * Select drive the model's commands as the UI does, with Harness.Answer filling each dialog;
 * Select waits for the command's OnCompleted event before FrameInfoModel is read. A wrong key must
 * leave the frame undecrypted and keep it ready for a later right key, and an S2 frame is checked
 * only for the nonces and extensions it shows without decryption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Utils;
using Xunit;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWaveZniffer.Interfaces;
using ZWaveZniffer.Services;
using ZWaveZnifferUI.Models;
using ZWaveZnifferUI.ViewModels;

namespace ZWaveZniffer.Tests
{
    /// <summary>
    /// Network keys entered, loaded from a keys folder, read from a trace and saved into it;
    /// S0 decryption of a selected frame; the S2 stand-in.
    /// </summary>
    public class SecurityTests
    {
        private const uint Home = 0xC0FFEE01;
        /// <summary>
        /// The exact text FrameInfoModel.ErrorMessage carries after a key fails on the frame; it is
        /// compared verbatim.
        /// </summary>
        private const string IncorrectKey = "Incorrect key. Please click on \"Decrypt\" button and try again.";
        /// <summary>
        /// Bytes 1 through 16, the same key the first test types as spaced hex text and the one
        /// AssertDecrypted expects under "Network Key".
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 16).Select(x => (byte)x).ToArray();
        /// <summary>
        /// Bytes 0x41 through 0x50, so the key differs from Key in every byte and the frame cannot
        /// be authenticated with it.
        /// </summary>
        private static readonly byte[] WrongKey = Enumerable.Range(0x41, 16).Select(x => (byte)x).ToArray();
        /// <summary>
        /// Second half of the S0 IV; its first byte is also written after the ciphertext of the
        /// encapsulation.
        /// </summary>
        private static readonly byte[] ReceiverNonce = { 0x5A, 1, 2, 3, 4, 5, 6, 7 };
        /// <summary>
        /// First half of the S0 IV and carried in clear at the start of the encapsulation.
        /// </summary>
        private static readonly byte[] SenderNonce = { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7, 0xA8 };

        /// <summary>The frames come from a sniffer, or from a network adapter (PTI chunks).</summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void EnteredKeyDecryptsTheSelectedFrameAndIsSavedIntoTheTrace(bool isTempKey, bool adapter)
        {
            // Plaintext 00 20 01 FF is the properties byte 00 followed by the command 20 01 FF,
            // matching "00" and "2001FF" in AssertDecrypted.
            var frames = S0Trace(Key, 0x00, 0x20, 0x01, 0xFF);
            // With adapter set, each frame is wrapped in a PTI chunk by AdapterTrace; otherwise
            // Harness writes the frames directly.
            var path = adapter ? AdapterTrace(frames) : Harness.WriteTrace(frames);
            var saved = Harness.TempFile(".zlf");
            var service = Harness.Open(path);
            // Index 0 is the nonce report and index 1 the encapsulation, which is the frame that
            // gets decrypted.
            var frameInfo = Select(service, 1);
            Assert.True(frameInfo.HasEncryptedContent);
            Assert.False(frameInfo.IsDecrypted);

            // Whether IsTempKey is set or cleared, the key must decrypt the frame and still end up
            // in the saved trace.
            EnterKey(service, "01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10", isTempKey);

            AssertDecrypted(service.ZnifferModel.FrameInfoModel);
            Assert.Equal("", service.ZnifferModel.FrameInfoModel.ErrorMessage);

            // SaveCommand finishes on another thread, so its OnCompleted event is waited for with
            // a 10 s bound.
            var done = new ManualResetEventSlim();
            var save = Model(service).SaveCommand;
            save.OnCompleted += done.Set;
            // Fills the save dialog with the target file and confirms it.
            Harness.Answer = (dialog, settings) => { ((ISaveFileModel)dialog).FileName = saved; return true; };
            save.Execute(null);
            Assert.True(done.Wait(10000));
            // The saved trace is read by a fresh service where no key was entered, so the
            // decrypted frame there proves the key was stored in the file.
            service.Dispose();

            var reopened = Harness.Open(saved);
            // Both frames, the nonce report and the encapsulation, are written to the saved trace.
            Assert.Equal(2, reopened.ZnifferModel.TraceModel.ZnifferFrames.Count);
            AssertDecrypted(Select(reopened, 1));
            reopened.Dispose();
            File.Delete(path);
            File.Delete(saved);
        }

        [Fact]
        public void WrongKeyIsRefusedAndKeepsTheEncapsulationForTheNextTry()
        {
            var path = Harness.WriteTrace(S0Trace(Key, 0x00, 0x20, 0x01, 0xFF));
            var service = Harness.Open(path);
            Select(service, 1);

            // First try with WrongKey, through the same dialog as the right key.
            EnterKey(service, WrongKey.GetHex(), false);

            var frameInfo = service.ZnifferModel.FrameInfoModel;
            Assert.False(frameInfo.IsDecrypted);
            Assert.Equal(IncorrectKey, frameInfo.ErrorMessage);
            // A failed key leaves no decrypted entries at all, not a partial list.
            Assert.Null(frameInfo.DecryptedInfo);
            // The frame still shows the security encapsulation, so the next key entered has the
            // ciphertext to work on.
            Assert.StartsWith("COMMAND_CLASS_SECURITY.", frameInfo.CommandClassOriObjects.Single().ToString());

            EnterKey(service, Key.GetHex(), false);

            AssertDecrypted(frameInfo);
            // After decryption the original command class stays the encapsulation, while
            // CommandClassObjects in AssertDecrypted shows the BASIC command.
            Assert.StartsWith("COMMAND_CLASS_SECURITY.", frameInfo.CommandClassOriObjects.Single().ToString());
            service.Dispose();
            File.Delete(path);
        }

        /// <summary>
        /// Keys come from every file of a keys folder (chosen in LoadKeysCommand's dialog, or the
        /// model's KeysPath at Start) or as LoadKeysCommand's parameter; a bad line skips the rest
        /// of its file only.
        /// </summary>
        [Theory]
        [InlineData("folder")]
        [InlineData("start")]
        [InlineData("parameter")]
        public void LoadedKeysDecryptTheSelectedFrame(string from)
        {
            // The three theory cases share this trace and this folder; they differ only in how the
            // keys reach the service.
            var trace = Harness.WriteTrace(S0Trace(Key, 0x00, 0x20, 0x01, 0xFF));
            var folder = Directory.CreateDirectory(Harness.TempFile("")).FullName;
            // The first line has no separator and ends the reading of bad.txt, so the well-formed
            // line after it never loads WrongKey.
            File.WriteAllLines(Path.Combine(folder, "bad.txt"), new[] { "no separator", "skipped;" + WrongKey.GetHex() });
            // The one good file holds a single line carrying Key.
            File.WriteAllLines(Path.Combine(folder, "network.keys"), new[] { "s0;" + Key.GetHex() });

            // Join without Open, so KeysPath can be set before Start in the "start" case.
            var service = Harness.Join(new FileZnifferService(), new FileDataSource(trace));
            if (from == "start")
                service.ZnifferModel.KeysPath = folder;
            service.Start(CancellationToken.None);
            Harness.Settle(service);
            var frameInfo = Select(service, 1);
            if (from == "folder")
            {
                Harness.Answer = (dialog, settings) => { ((IFolderBrowserModel)dialog).FolderPath = folder; return true; };
                Model(service).LoadKeysCommand.Execute(null);
                // Choosing a folder in the dialog also stores it as the model's KeysPath.
                Assert.Equal(folder, service.ZnifferModel.KeysPath);
            }
            else if (from == "parameter")
                Model(service).LoadKeysCommand.Execute(Key);

            // The frame selected before the folder or parameter case loaded its key is the same
            // object, now decrypted in place.
            AssertDecrypted(frameInfo);
            Assert.NotEqual(IncorrectKey, frameInfo.ErrorMessage);
            // Exactly one new key, Key, in every case, so neither the skipped line nor a second
            // load added another.
            Assert.Equal(new[] { Key }, service.SecurityManager.GetNewlyAddedNetworkKeysAttachment().NetworkKeys);
            service.Dispose();
            File.Delete(trace);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void S2FrameShowsItsNoncesAndExtensionsUndecrypted()
        {
            // Receiver entropy is 0x10 to 0x1F and sender entropy 0x80 to 0x8F, so each shown
            // value can be told apart.
            var receiverEntropy = Enumerable.Range(0x10, 16).Select(x => (byte)x).ToArray();
            var senderEntropy = Enumerable.Range(0x80, 16).Select(x => (byte)x).ToArray();
            // The receiver's S2 nonce report carrying its entropy, then the sender's encapsulation
            // with an 18-byte extension of type 0x41 carrying the sender's entropy, followed by
            // ten zero bytes.
            var path = Harness.WriteTrace(new[]
            {
                Harness.Singlecast(Home, 3, 2, 1, new byte[] { 0x9F, 0x02, 0x01, 0x01 }.Concat(receiverEntropy).ToArray()),
                Harness.Singlecast(Home, 2, 3, 2, new byte[] { 0x9F, 0x03, 0x02, 0x01, 18, 0x41 }.Concat(senderEntropy).Concat(new byte[10]).ToArray()),
            });
            var service = Harness.Open(path);
            // A key is entered before selecting, yet the S2 frame must stay undecrypted.
            EnterKey(service, Key.GetHex(), false);

            var frameInfo = Select(service, 1);

            Assert.True(frameInfo.HasEncryptedContent);
            Assert.False(frameInfo.IsDecrypted);
            // Receiver Nonce comes from the report; Sender Nonce and Span both show the sender's
            // entropy from the extension.
            Assert.Equal(new[] { "Receiver Nonce", "Sender Nonce", "Span" }, frameInfo.DecryptedInfo.Select(x => x.Name));
            Assert.Equal(new[] { receiverEntropy.GetHex(), senderEntropy.GetHex(), senderEntropy.GetHex() }, frameInfo.DecryptedInfo.Select(x => x.Value));
            // The Span entry's first child must read "1".
            Assert.Equal("1", frameInfo.DecryptedInfo[2].Children[0].Value);
            service.Dispose();
            File.Delete(path);
        }

        /// <summary>
        /// Checks the three decrypted entries (key used, properties byte, content), which are
        /// exactly what S0Trace encrypted, and that the decoded command is BASIC.
        /// </summary>
        private static void AssertDecrypted(IZnifferFrameModel frameInfo)
        {
            Assert.True(frameInfo.IsDecrypted);
            Assert.Equal(new[] { "Network Key", "Properties", "Content" }, frameInfo.DecryptedInfo.Select(x => x.Name));
            Assert.Equal(new[] { Key.GetHex(), "00", "2001FF" }, frameInfo.DecryptedInfo.Select(x => x.Value));
            Assert.StartsWith("COMMAND_CLASS_BASIC.", frameInfo.CommandClassObjects.Single().ToString());
        }

        private static ZnifferModel Model(ZnifferService service)
        {
            // The commands used here live on the concrete ZnifferModel, so the interface is cast.
            return (ZnifferModel)service.ZnifferModel;
        }

        /// <summary>DecryptCommand with its EnterKeyViewModel answered.</summary>
        private static void EnterKey(ZnifferService service, string keyText, bool isTempKey)
        {
            // Fills the enter-key dialog and answers with OkCommand.CanExecute, so key text the
            // dialog rejects counts as a cancelled dialog.
            Harness.Answer = (dialog, settings) =>
            {
                var enterKey = (EnterKeyViewModel)dialog;
                enterKey.KeyText = keyText;
                enterKey.IsTempKey = isTempKey;
                // The answer decides whether DecryptCommand goes on with the key.
                return enterKey.OkCommand.CanExecute(null);
            };
            // DecryptCommand opens EnterKeyViewModel, which is answered by the Harness.Answer set
            // just above.
            Model(service).DecryptCommand.Execute(null);
        }

        /// <summary>Selects the frame at index as the trace view does and waits for its details.</summary>
        private static IZnifferFrameModel Select(ZnifferService service, int index)
        {
            // OnSelectedItemsChangedCommand exists only on TraceViewModel, so the interface is
            // cast.
            var trace = (TraceViewModel)service.ZnifferModel.TraceModel;
            var done = new ManualResetEventSlim();
            trace.OnSelectedItemsChangedCommand.OnCompleted += done.Set;
            // The selection is passed as a list of IntRef items, the form the grid uses.
            trace.OnSelectedItemsChangedCommand.Execute(new List<IntRef> { trace.ZnifferFrames[index] });
            Assert.True(done.Wait(10000));
            // Unhooked so a later Select waits only on its own event.
            trace.OnSelectedItemsChangedCommand.OnCompleted -= done.Set;
            // The same FrameInfoModel object is updated in place by later key entries, which is
            // why WrongKeyIsRefused can keep checking one reference.
            return service.ZnifferModel.FrameInfoModel;
        }

        /// <summary>
        /// The receiver's (3) NONCE_REPORT to the sender (2), then the sender's S0 encapsulation of
        /// properties‖command: OFB with Kenc, CBC-MAC with Kauth over header, nodes, length and E.
        /// </summary>
        private static byte[][] S0Trace(byte[] key, params byte[] plain)
        {
            // IV = sender nonce ‖ receiver nonce, 16 bytes.
            var iv = SenderNonce.Concat(ReceiverNonce).ToArray();
            var stream = new List<byte>();
            // OFB keystream: each block is AES under Kenc of the previous block, starting from the
            // IV, and whole 16-byte blocks are added until the plaintext is covered; 4 plaintext
            // bytes need one block.
            for (var block = iv; stream.Count < plain.Length; stream.AddRange(block))
                block = Aes(Block(key, 0xAA), block);
            // E is the plaintext XOR the first keystream bytes, so it has the same length as the
            // plaintext.
            var e = plain.Select((p, i) => (byte)(p ^ stream[i])).ToArray();
            // Authenticated data is the 0x81 command byte, source 2, destination 3, the length of
            // E, then E itself: 81 02 03 04 plus 4 bytes for the plaintext above.
            var data = new byte[] { 0x81, 2, 3, (byte)e.Length }.Concat(e).ToArray();
            // Kauth is AES of sixteen 0x55 bytes under the key, and the MAC starts as AES of the
            // IV under Kauth.
            var mac = Aes(Block(key, 0x55), iv);
            // CBC-MAC over the data in 16-byte blocks, zero-filling past its end; the 8 bytes
            // above take one round.
            for (int i = 0; i < data.Length; i += 16)
                mac = Aes(Block(key, 0x55), mac.Select((m, j) => (byte)(m ^ (i + j < data.Length ? data[i + j] : 0))).ToArray());
            // Node 3 sends 0x98 0x80 with the receiver nonce to node 2, then node 2 sends 0x98
            // 0x81, the sender nonce, E, the receiver nonce's first byte and the first 8 MAC
            // bytes.
            return new[]
            {
                Harness.Singlecast(Home, 3, 2, 1, new byte[] { 0x98, 0x80 }.Concat(ReceiverNonce).ToArray()),
                Harness.Singlecast(Home, 2, 3, 2, new byte[] { 0x98, 0x81 }.Concat(SenderNonce).Concat(e).Concat(new[] { ReceiverNonce[0] }).Concat(mac.Take(8)).ToArray()),
            };
        }

        /// <summary>A trace of PTI chunks: [length 0 record], the record a version 2 header, receive start, MAC frame, receive end and radio bytes.</summary>
        private static string AdapterTrace(byte[][] frames)
        {
            var path = Harness.TempFile(".zlf");
            var writer = new StorageWriter();
            writer.Open(path, new StorageHeader());
            foreach (var frame in frames)
            {
                // For an n-byte frame, the payload is 1 + 10 + 1 + n + 6 = 18 + n bytes.
                var pti = new byte[] { 2 }.Concat(new byte[10]).Concat(new byte[] { 0xF8 }).Concat(frame).Concat(new byte[] { 0xF9, 0xC8, 0, 1, 0, 0 }).ToArray();
                // The payload is framed by 0x5B, its length plus 2 and 0 before it, and 0x5D after
                // it, in a chunk typed ApiTypes.PTI.
                writer.Write(new DataChunk(new byte[] { 0x5B, (byte)(pti.Length + 2), 0 }.Concat(pti).Concat(new byte[] { 0x5D }).ToArray(), 1, false, ApiTypes.PTI));
            }
            writer.Close();
            return path;
        }

        private static byte[] Block(byte[] key, byte fill)
        {
            // Derives a subkey as AES under key of sixteen copies of fill: 0xAA gives Kenc and
            // 0x55 gives Kauth.
            return Aes(key, Enumerable.Repeat(fill, 16).ToArray());
        }

        private static byte[] Aes(byte[] key, byte[] block)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                // ECB without padding makes one raw AES block encryption; TransformFinalBlock is
                // always handed exactly 16 bytes.
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                return aes.CreateEncryptor().TransformFinalBlock(block, 0, 16);
            }
        }
    }
}
