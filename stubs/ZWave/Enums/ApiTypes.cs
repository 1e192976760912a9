// Stand-in for the outside ZWave library: ApiTypes, the kind of data a chunk or frame carries.
namespace ZWave.Enums
{
    public enum ApiTypes
    {
        Other = 0,
        Zniffer = 1,
        // The serial API name of sniffer frames: the same value as Zniffer.
        SERIAL_API_ZNIFFER_CMD = Zniffer,
        Serial = 2,
        Data = 3,
        Attachment = 4,
        Pti = 5,
        // The name the TCP capture stores: the same value as Pti.
        PTI = Pti,
        PtiAlt = 6,
        MsgCommand_V1 = 7,
        ZwaveKeep = 8,
        ApplicationCommand = 9,
        SendData = 10,
        SendDataBridge = 11,
        ApplicationCommandHandler = 12,
        ApplicationCommandHandlerBridge = 13,
        ApplicationCommandHandlerMulticast = 14,
        ReceiveData = 15,
        SendDataRequest = 16,
        ReceiveDataRequest = 17,
        ManagementPRO = 18,
        SERIAL_API_PRIMARY_CONTROLLER_BRIDGE_RESUME_SEND_COMMAND = 19,
        SERIAL_API_PRIMARY_CONTROLLER_BRIDGE_SUSPEND_SEND_COMMAND = 20
    }
}
