namespace ZWaveZniffer
{
    /// <summary>
    /// The console options; None marks an unknown option.
    /// </summary>
    public enum ConsoleCommands
    {
        None,
        Source,
        Frequency,
        Baudrate,
        Version
    }
}
