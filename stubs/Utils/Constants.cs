// Stand-in for the outside Utils library: shared constants.
namespace Utils
{
    public static class Constants
    {
        /// <summary>Value of an erased (unprogrammed) flash byte.</summary>
        public const byte BLANK_VALUE = 0xFF;
    }
}
