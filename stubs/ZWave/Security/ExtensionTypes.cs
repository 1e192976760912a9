// Stand-in for the outside ZWave library: the S2 extension types.
namespace ZWave.Security
{
  public enum ExtensionTypes : byte
  {
    Span = 0x01,
    Mpan = 0x02,
    Mgrp = 0x03,
    Mos = 0x04
  }
}
