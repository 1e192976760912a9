// Stand-in for the outside ZWave library: ProgrammerCommandTypes, the command byte of a chip programmer frame.
namespace ZWave.Enums
{
    public enum ProgrammerCommandTypes : byte
    {
        EnableInterface = 0x01,
        ReadFlash = 0x02,
        ReadSram = 0x03,
        ContinueRead = 0x04,
        WriteSram = 0x05,
        ContinueWrite = 0x06,
        EraseChip = 0x07,
        EraseSector = 0x08,
        WriteFlashSector = 0x09,
        CheckState = 0x0A,
        ReadSignatureByte = 0x0B,
        DisableEooSMode = 0x0C,
        EnableEooSMode = 0x0D,
        SetLockBits = 0x0E,
        ReadLockBits = 0x0F,
        SetNvr = 0x10,
        ReadNvr = 0x11,
        RunCrcCheck = 0x12,
        ResetChip = 0x13
    }
}
