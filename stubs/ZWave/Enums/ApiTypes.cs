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
        // Radio frames as the trace view's colours and command-class highlight read them.
        ApplicationCommand = Zniffer,
        SendData = Pti,
        SendDataBridge = 11,
        ApplicationCommandHandler = 12,
        // Radio frames of a sniffer (Zniffer) or a network adapter (Pti): selecting one decodes its command classes.
        ApplicationCommandHandlerBridge = Pti,
        ApplicationCommandHandlerMulticast = Zniffer,
        ReceiveData = 15,
        // Radio frames as the network load counts them.
        SendDataRequest = Pti,
        ReceiveDataRequest = Zniffer,
        ManagementPRO = 18,
        // Adapter frames reach transport-service and security parsing in ZnifferService.Add as sniffer frames do.
        SERIAL_API_PRIMARY_CONTROLLER_BRIDGE_RESUME_SEND_COMMAND = Pti,
        SERIAL_API_PRIMARY_CONTROLLER_BRIDGE_SUSPEND_SEND_COMMAND = 20
    }
}
