// Stand-in for the outside ZWave library: the sniffer's security manager (network keys, nonces seen
// in the trace, S0 decryption; S2 frames are only parsed, not decrypted).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using ZWave.CommandClasses;
using ZWave.Layers;
using ZWave.Security;

namespace ZWave.ZnifferApplication
{
  public class SecurityManager
  {
    private readonly object _locker = new object();
    private readonly List<byte[]> _networkKeys = new List<byte[]>();
    private readonly List<byte[]> _tempNetworkKeys = new List<byte[]>();
    private readonly List<byte[]> _newNetworkKeys = new List<byte[]>();
    private readonly List<byte[]> _newTempNetworkKeys = new List<byte[]>();
    // Nonces by (home id, reporting node, node the report went to), oldest first.
    private readonly Dictionary<long, List<byte[]>> _s0Nonces = new Dictionary<long, List<byte[]>>();
    private readonly Dictionary<long, byte[]> _s2ReceiverEntropies = new Dictionary<long, byte[]>();
    // S2 spans by (home id, lower node, higher node): both directions share one span.
    private readonly Dictionary<long, SpanRecord> _s2Spans = new Dictionary<long, SpanRecord>();
    private int _spanSyncId;

    #region Keys

    /// <summary>Adds a key entered in this session (saved into the trace by GetNewlyAddedNetworkKeysAttachment).</summary>
    public void AddNewSecurityKey(byte[] key)
    {
      lock (_locker)
      {
        if (AddKey(_networkKeys, key))
          _newNetworkKeys.Add(key);
      }
    }

    public void AddNewTempSecurityKey(byte[] key)
    {
      lock (_locker)
      {
        if (AddKey(_tempNetworkKeys, key))
          _newTempNetworkKeys.Add(key);
      }
    }

    /// <summary>Adds keys read from a trace file.</summary>
    public void AddSecurityKeys(List<byte[]> keys)
    {
      lock (_locker)
      {
        if (keys != null)
          foreach (var key in keys)
            AddKey(_networkKeys, key);
      }
    }

    public void AddTempSecurityKeys(List<byte[]> keys)
    {
      lock (_locker)
      {
        if (keys != null)
          foreach (var key in keys)
            AddKey(_tempNetworkKeys, key);
      }
    }

    /// <summary>The keys added in this session, or null when there are none.</summary>
    public NetworkKeysAttachment GetNewlyAddedNetworkKeysAttachment()
    {
      lock (_locker)
      {
        if (_newNetworkKeys.Count == 0 && _newTempNetworkKeys.Count == 0)
          return null;
        return new NetworkKeysAttachment(new List<byte[]>(_newNetworkKeys), new List<byte[]>(_newTempNetworkKeys));
      }
    }

    private static bool AddKey(List<byte[]> keys, byte[] key)
    {
      if (key == null || keys.Any(x => x.SequenceEqual(key)))
        return false;
      keys.Add(key);
      return true;
    }

    #endregion

    #region Nonces and spans

    /// <summary>
    /// Remembers the nonces a frame reports (S0 NONCE_REPORT 0x98 0x80, S2 NONCE_REPORT 0x9F 0x02)
    /// and gives S2 frames the span they belong to.
    /// </summary>
    public void ParseSecurity(DataItem di)
    {
      byte[] payload = di.LastPayload ?? di.Payload;
      if (payload == null || payload.Length < 2 || di.HomeId == null || di.HomeId.Length < 4)
        return;
      if (payload[0] == COMMAND_CLASS_SECURITY.ID && payload[1] == 0x80 && payload.Length >= 10)
      {
        lock (_locker)
        {
          long key = GetKey(di.HomeId, di.Source, di.Destination);
          List<byte[]> nonces;
          if (!_s0Nonces.TryGetValue(key, out nonces))
          {
            nonces = new List<byte[]>();
            _s0Nonces.Add(key, nonces);
          }
          byte[] nonce = payload.Skip(2).Take(8).ToArray();
          if (nonces.Count == 0 || !nonces[nonces.Count - 1].SequenceEqual(nonce))
            nonces.Add(nonce);
        }
      }
      else if (payload[0] == COMMAND_CLASS_SECURITY_2.ID && payload[1] == 0x02 && payload.Length >= 20)
      {
        // NONCE_REPORT: sequence number, properties (bit 0 SOS), receiver entropy input.
        if ((payload[3] & 0x01) == 0x01)
        {
          lock (_locker)
          {
            _s2ReceiverEntropies[GetKey(di.HomeId, di.Source, di.Destination)] = payload.Skip(4).Take(16).ToArray();
            _s2Spans.Remove(GetPairKey(di.HomeId, di.Source, di.Destination));
          }
        }
      }
      else if (payload[0] == COMMAND_CLASS_SECURITY_2.ID && payload[1] == COMMAND_CLASS_SECURITY_2.SECURITY_2_MESSAGE_ENCAPSULATION.ID)
      {
        COMMAND_CLASS_SECURITY_2.SECURITY_2_MESSAGE_ENCAPSULATION cmd = payload;
        var span = cmd.properties1.extension == 0x01 ? cmd.vg1.FirstOrDefault(x => x.properties1.type == (byte)ExtensionTypes.Span && x.extension.Length == 16) : null;
        lock (_locker)
        {
          long pairKey = GetPairKey(di.HomeId, di.Source, di.Destination);
          SpanRecord spanRecord;
          if (span != null)
          {
            // The sender entropy pairs with the receiver entropy the destination reported to this sender.
            byte[] receiverEntropy;
            _s2ReceiverEntropies.TryGetValue(GetKey(di.HomeId, di.Destination, di.Source), out receiverEntropy);
            spanRecord = new SpanRecord(++_spanSyncId, receiverEntropy, span.extension);
            _s2Spans[pairKey] = spanRecord;
          }
          else
          {
            _s2Spans.TryGetValue(pairKey, out spanRecord);
          }
          di.Span = spanRecord;
        }
      }
    }

    private static long GetKey(byte[] homeId, ushort from, ushort to)
    {
      long home = ((long)homeId[0] << 24) | ((long)homeId[1] << 16) | ((long)homeId[2] << 8) | homeId[3];
      return (home << 32) | ((long)from << 16) | to;
    }

    private static long GetPairKey(byte[] homeId, ushort nodeA, ushort nodeB)
    {
      return GetKey(homeId, Math.Min(nodeA, nodeB), Math.Max(nodeA, nodeB));
    }

    #endregion

    #region Decryption

    /// <summary>
    /// Decrypts an S0 SECURITY_MESSAGE_ENCAPSULATION (0x98 0x81 or 0xC1) with every known key and
    /// the nonces the receiver reported to the sender earlier in the trace; true when a MAC matches.
    /// </summary>
    public bool DecryptS0(DataItem di, out byte[] networkKey, out byte[] content, out byte properties)
    {
      networkKey = null;
      content = null;
      properties = 0;
      byte[] payload = di.LastPayload ?? di.Payload;
      if (payload == null || payload.Length < 20 || di.HomeId == null || di.HomeId.Length < 4)
        return false;
      COMMAND_CLASS_SECURITY.SECURITY_MESSAGE_ENCAPSULATION cmd = payload;
      byte[] encrypted = new[] { payload[10] }.Concat(cmd.commandByte).ToArray();

      List<byte[]> keys;
      List<byte[]> receiverNonces;
      lock (_locker)
      {
        keys = _networkKeys.Concat(_tempNetworkKeys).Where(x => x.Length == 16).ToList();
        if (!_s0Nonces.TryGetValue(GetKey(di.HomeId, di.Destination, di.Source), out receiverNonces))
          return false;
        receiverNonces = receiverNonces.Where(x => x[0] == cmd.receiversNonceIdentifier).Reverse().ToList();
      }
      foreach (var receiverNonce in receiverNonces)
      {
        byte[] iv = cmd.initializationVector.Concat(receiverNonce).ToArray();
        foreach (var key in keys)
        {
          byte[] authKey = EncryptBlock(key, Enumerable.Repeat((byte)0x55, 16).ToArray());
          byte[] mac = ComputeMacS0(authKey, iv, payload[1], (byte)di.Source, (byte)di.Destination, encrypted);
          if (mac.SequenceEqual(cmd.messageAuthenticationCode))
          {
            byte[] encKey = EncryptBlock(key, Enumerable.Repeat((byte)0xAA, 16).ToArray());
            byte[] decrypted = CryptOfb(encKey, iv, encrypted);
            networkKey = key;
            properties = decrypted[0];
            content = decrypted.Skip(1).ToArray();
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// S2 frames are not decrypted here: the unencrypted extensions are parsed and false is returned.
    /// </summary>
    public bool DecryptS2(DataItem di, out byte[] networkKey, out byte[] content, out Extensions extensions)
    {
      networkKey = null;
      content = null;
      extensions = null;
      byte[] payload = di.LastPayload ?? di.Payload;
      if (payload == null || payload.Length < 4)
        return false;
      COMMAND_CLASS_SECURITY_2.SECURITY_2_MESSAGE_ENCAPSULATION cmd = payload;
      extensions = new Extensions();
      if (cmd.properties1.extension == 0x01)
        extensions.ExtensionsList = cmd.vg1;
      return false;
    }

    /// <summary>Output feedback mode built on single-block AES-ECB encryption.</summary>
    internal static byte[] CryptOfb(byte[] key, byte[] iv, byte[] data)
    {
      byte[] ret = new byte[data.Length];
      byte[] block = iv;
      for (int i = 0; i < data.Length; i++)
      {
        if (i % 16 == 0)
          block = EncryptBlock(key, block);
        ret[i] = (byte)(data[i] ^ block[i % 16]);
      }
      return ret;
    }

    /// <summary>
    /// S0 MAC: AES-CBC-MAC over the encrypted IV, then header byte, source, destination, length and
    /// the encrypted payload, zero padded; the first 8 bytes.
    /// </summary>
    internal static byte[] ComputeMacS0(byte[] authKey, byte[] iv, byte header, byte source, byte destination, byte[] encrypted)
    {
      byte[] data = new[] { header, source, destination, (byte)encrypted.Length }.Concat(encrypted).ToArray();
      byte[] block = EncryptBlock(authKey, iv);
      for (int i = 0; i < data.Length; i += 16)
      {
        byte[] next = new byte[16];
        for (int j = 0; j < 16; j++)
          next[j] = (byte)(block[j] ^ (i + j < data.Length ? data[i + j] : 0));
        block = EncryptBlock(authKey, next);
      }
      return block.Take(8).ToArray();
    }

    internal static byte[] EncryptBlock(byte[] key, byte[] block)
    {
      using (var aes = Aes.Create())
      {
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.None;
        aes.Key = key;
        using (var encryptor = aes.CreateEncryptor())
        {
          return encryptor.TransformFinalBlock(block, 0, 16);
        }
      }
    }

    #endregion
  }
}
