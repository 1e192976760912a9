// Stand-in for the outside ZWave library: the programmer of the sniffer's chip. No chip can be reached here, so this
// plain stand-in works on an in-memory chip image (flash, NVR, lock bits) that keeps what each step writes.
using System;
using Utils;
using ZWave.Layers;
using ZWave.ProgrammerApplication.Enums;
using ZWave.ProgrammerApplication.Operations;

namespace ZWave.ProgrammerApplication.Devices
{
  public class Programmer : IDisposable
  {
    private const int FlashSize = 128 * 1024;
    private const int SectorSize = 2048;
    private const int NvrSize = 256;
    private const int LockBitsSize = 9;
    /// <summary>Bit of lock byte 8 that is cleared while the auto-programming-mode lock is set.</summary>
    private const byte ApmLockBit = 0x01;
    private const int CrcPassed = 2;
    private const int CrcFailed = 3;
    private static readonly byte[] Signature = { 0x53, 0x54, 0x41, 0x4E, 0x44, 0x49, 0x4E }; // "STANDIN"

    private readonly byte[] _flash = Blank(FlashSize);
    private readonly byte[] _nvr = Blank(NvrSize);
    private readonly byte[] _lockBits = Blank(LockBitsSize);
    private bool _isConnected;
    private bool _isInInterface;
    /// <summary>Auto-programming mode: the chip enters its interface at power reset by itself.</summary>
    private bool _isApm = true;
    private bool _isBasicSoftwareApm;

    public IDataSource DataSource { get; private set; }

    /// <summary>Tries per command on a wire; the in-memory chip answers each command at the first.</summary>
    public int CommandsCount { get; set; }

    public Action AssertResetNSignalCallback { get; set; }
    public Action DeassertResetNSignalCallback { get; set; }
    public Action PowerResetCallback { get; set; }
    public Action CheckDriverCallback { get; set; }

    public byte[] CalibrationData { get; set; }
    public byte[] UsbLoader1 { get; set; }
    public byte[] UsbLoader2 { get; set; }

    /// <summary>Set by RunCrcCheck: 2 when the flash matches its CRC, 3 when not.</summary>
    public int CheckStateResult { get; private set; }

    /// <summary>True while RESET_N is held (asked of the user to enter the interface) and not yet released.</summary>
    public bool IsResetNSignalAsserted { get; private set; }

    public CommunicationStatuses Connect(IDataSource dataSource)
    {
      if (dataSource == null || string.IsNullOrEmpty(dataSource.SourceName))
        return CommunicationStatuses.PortIsNotAvailable;
      this.DataSource = dataSource;
      _isConnected = true;
      return CommunicationStatuses.Done;
    }

    /// <summary>Reconnects to the last data source.</summary>
    public CommunicationStatuses Connect()
    {
      return this.Connect(this.DataSource);
    }

    /// <summary>Takes over a port a device has already opened.</summary>
    public CommunicationStatuses Connect(ITransportClient transportClient)
    {
      if (transportClient == null || !transportClient.IsOpen)
        return CommunicationStatuses.PortIsNotAvailable;
      return this.Connect(transportClient.DataSource);
    }

    public void Disconnect()
    {
      _isConnected = false;
      _isInInterface = false;
    }

    public bool EnableInterface(StartModes mode)
    {
      if (!_isConnected)
        return false;
      if (mode == StartModes.EnterInterfaceWithBasicSoftwareAPM)
      {
        _isInInterface = _isBasicSoftwareApm;
        return _isInInterface;
      }
      if (!_isApm && !this.IsResetNSignalAsserted)
      {
        this.AssertResetNSignalCallback?.Invoke();
        this.IsResetNSignalAsserted = true;
      }
      _isInInterface = true;
      return true;
    }

    /// <summary>Leaves the interface and restarts the chip; releases RESET_N when asked to and it is held.</summary>
    public void ResetChip(bool deassertResetN = true)
    {
      _isInInterface = false;
      _isBasicSoftwareApm = false;
      if (deassertResetN && this.IsResetNSignalAsserted)
      {
        this.DeassertResetNSignalCallback?.Invoke();
        this.IsResetNSignalAsserted = false;
      }
    }

    public void PowerReset()
    {
      this.PowerResetCallback?.Invoke();
      _isInInterface = false;
      _isBasicSoftwareApm = false;
      this.IsResetNSignalAsserted = false;
    }

    /// <summary>Restarts the chip into the basic software APM of its loader.</summary>
    public void EnableBasicSoftwareAPM()
    {
      if (!_isConnected)
        return;
      _isInInterface = false;
      _isBasicSoftwareApm = true;
    }

    public ProgrammerResult<byte> ReadSignatureByte(int index)
    {
      var ok = this.IsReady && index >= 0 && index < Signature.Length;
      return new ProgrammerResult<byte>(ok, ok ? Signature[index] : (byte)0);
    }

    public ProgrammerResult<byte[]> ReadNvr()
    {
      return this.Read(_nvr, 0, NvrSize);
    }

    public ProgrammerResult SetNvr(byte[] nvr)
    {
      return this.Program(_nvr, nvr, 0, 0, nvr?.Length ?? 0, null);
    }

    public ProgrammerResult<byte[]> ReadLockBits()
    {
      return this.Read(_lockBits, 0, LockBitsSize);
    }

    public ProgrammerResult SetLockBits(byte[] lockBits)
    {
      return this.Program(_lockBits, lockBits, 0, 0, lockBits?.Length ?? 0, null);
    }

    /// <summary>Erases flash, NVR and lock bits.</summary>
    public ProgrammerResult EraseChip()
    {
      if (!this.IsReady)
        return new ProgrammerResult(false);
      Fill(_flash, 0, FlashSize);
      Fill(_nvr, 0, NvrSize);
      Fill(_lockBits, 0, LockBitsSize);
      return new ProgrammerResult(true);
    }

    public ProgrammerResult EraseSector(int sector)
    {
      if (!this.IsReady || sector < 0 || (sector + 1) * SectorSize > FlashSize)
        return new ProgrammerResult(false);
      Fill(_flash, sector * SectorSize, SectorSize);
      return new ProgrammerResult(true);
    }

    public ProgrammerResult WriteFlash(byte[] data, int index, int address, int length, Action<int, int> progress = null)
    {
      return this.Program(_flash, data, index, address, length, progress);
    }

    public ProgrammerResult<byte[]> ReadFlash(int address, int length)
    {
      return this.Read(_flash, address, length);
    }

    /// <summary>Checks the flash against the CRC-32 in its last four bytes.</summary>
    public ProgrammerResult RunCrcCheck()
    {
      if (!this.IsReady)
        return new ProgrammerResult(false);
      this.CheckStateResult = Crc32(_flash, FlashSize - 4) == ReadCrc(_flash, FlashSize) ? CrcPassed : CrcFailed;
      return new ProgrammerResult(true);
    }

    /// <summary>Turns auto-programming mode on, so a broken update still comes up in the interface.</summary>
    public ProgrammerResult SetAPM_ClearAutoProg0()
    {
      if (!this.IsReady)
        return new ProgrammerResult(false);
      _isApm = true;
      return new ProgrammerResult(true);
    }

    /// <summary>Turns auto-programming mode off, so the chip starts the new firmware.</summary>
    public ProgrammerResult ClearAPM_ClearAutoProg1()
    {
      if (!this.IsReady)
        return new ProgrammerResult(false);
      _isApm = false;
      return new ProgrammerResult(true);
    }

    public static bool IsAPM_LB(byte lockByte)
    {
      return (lockByte & ApmLockBit) == 0;
    }

    /// <summary>
    /// Puts the CRC-32 of data[0..size-4) big-endian into its last four bytes when they are blank
    /// (all 0xFF or all 0x00); otherwise answers whether the CRC already there is right.
    /// </summary>
    public static bool AddCrc32AtEnd(byte[] data, int size)
    {
      var crc = Crc32(data, size - 4);
      var isBlank = true;
      for (int i = size - 4; i < size; i++)
        isBlank &= data[i] == data[size - 4] && (data[i] == 0xFF || data[i] == 0x00);
      if (!isBlank)
        return ReadCrc(data, size) == crc;
      for (int i = 0; i < 4; i++)
        data[size - 4 + i] = (byte)(crc >> (24 - 8 * i));
      return true;
    }

    public void Dispose()
    {
      this.Disconnect();
    }

    private bool IsReady
    {
      get { return _isConnected && _isInInterface; }
    }

    private ProgrammerResult<byte[]> Read(byte[] memory, int address, int length)
    {
      if (!this.IsReady || address < 0 || length < 0 || address + length > memory.Length)
        return new ProgrammerResult<byte[]>(false, null);
      var result = new byte[length];
      Array.Copy(memory, address, result, 0, length);
      return new ProgrammerResult<byte[]>(true, result);
    }

    /// <summary>Programming only clears bits, as on the chip: what was erased reads back as written.</summary>
    private ProgrammerResult Program(byte[] memory, byte[] data, int index, int address, int length, Action<int, int> progress)
    {
      if (!this.IsReady || data == null || index < 0 || address < 0 || length < 0 || index + length > data.Length || address + length > memory.Length)
        return new ProgrammerResult(false);
      for (int i = 0; i < length; i++)
      {
        memory[address + i] &= data[index + i];
        if ((i + 1) % SectorSize == 0 || i + 1 == length)
          progress?.Invoke(i + 1, length);
      }
      return new ProgrammerResult(true);
    }

    private static byte[] Blank(int size)
    {
      var result = new byte[size];
      Fill(result, 0, size);
      return result;
    }

    private static void Fill(byte[] memory, int from, int length)
    {
      for (int i = from; i < from + length; i++)
        memory[i] = 0xFF;
    }

    private static uint ReadCrc(byte[] data, int size)
    {
      return (uint)(data[size - 4] << 24 | data[size - 3] << 16 | data[size - 2] << 8 | data[size - 1]);
    }

    /// <summary>CRC-32 (polynomial 0xEDB88320, reflected, initial and final XOR 0xFFFFFFFF).</summary>
    private static uint Crc32(byte[] data, int length)
    {
      uint crc = 0xFFFFFFFF;
      for (int i = 0; i < length; i++)
      {
        crc ^= data[i];
        for (int k = 0; k < 8; k++)
          crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
      }
      return ~crc;
    }
  }
}
