namespace ZWaveZniffer
{
    /// <summary>
    /// Console entry point; Main takes no action on its arguments.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
