// Stand-in for the outside ZWave library: CommandTypes, the serial API command byte of a frame.
namespace ZWave.Enums
{
    /// <summary>
    /// Only some serial API function ids have a name here; a command byte outside this list still
    /// casts, but to a value with no member name.
    /// </summary>
    public enum CommandTypes : byte
    {
        CmdSerialApiGetInitData = 0x02,
        CmdApplicationCommandHandler = 0x04,
        CmdZWaveGetControllerCapabilities = 0x05,
        CmdSerialApiSetTimeouts = 0x06,
        CmdSerialApiGetCapabilities = 0x07,
        CmdSerialApiSoftReset = 0x08,
        CmdZWaveSendNodeInformation = 0x12,
        CmdZWaveSendData = 0x13,
        CmdZWaveSendDataMulti = 0x14,
        CmdZWaveGetVersion = 0x15,
        CmdZWaveSendDataAbort = 0x16,
        CmdZWaveRfPowerLevelSet = 0x17,
        CmdZWaveGetRandom = 0x1C,
        CmdMemoryGetId = 0x20,
        CmdMemoryGetByte = 0x21,
        CmdZWaveReadMemory = 0x23,
        CmdZWaveSetLearnNodeState = 0x40,
        CmdZWaveGetNodeProtocolInfo = 0x41,
        CmdZWaveSetDefault = 0x42,
        CmdZWaveAddNodeToNetwork = 0x4A,
        CmdZWaveRemoveNodeFromNetwork = 0x4B,
        CmdZWaveSetLearnMode = 0x50,
        CmdZWaveRequestNodeInfo = 0x60,
        CmdZWaveRemoveFailedNodeId = 0x61,
        CmdZWaveIsFailedNode = 0x62
    }
}
