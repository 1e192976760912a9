// Stand-in for the outside ZWave library: the programmer's frame layer; the stand-in chip is in memory, so no programmer frames go on the wire.
namespace ZWave.ProgrammerApplication
{
  public class ProgrammerFrameLayer
  {
  }
}
