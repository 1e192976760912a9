// Stand-in for the outside ZWave library: the small enums of the layers (attachments, ports, speeds, statuses).
namespace ZWave.Layers
{
    /// <summary>What an attachment chunk of a trace file holds; the first byte of its data.</summary>
    public enum AttachmentTypes : byte
    {
        NetworkKeys = 1,
        Session = 2,
        FrameComment = 3
    }

    public enum AutoProgDeviceTypes
    {
        None = 0,
        AutoProgDevice,
        AutoProgDevice500Usb,
        AutoProgDevice700Usb,
        Ver4,
        Ver5
    }

    /// <summary>Serial speeds; the value is the speed in bit/s.</summary>
    public enum BaudRates
    {
        BaudRate115200 = 115200,
        Baudrate_115200 = BaudRate115200,
        BaudRate230400 = 230400,
        Baudrate_230400 = BaudRate230400
    }

    public enum CommunicationStatuses
    {
        Done = 0,
        Failed,
        PortIsNotAvailable
    }
}
