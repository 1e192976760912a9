// Stand-in for the outside ZWave library: the ways the programmer puts the chip into its programming interface.
namespace ZWave.ProgrammerApplication.Enums
{
  public enum StartModes
  {
    /// <summary>At power reset: by itself in auto-programming mode, else with RESET_N held.</summary>
    EnterInterfaceOnPowerReset,
    /// <summary>From the basic software APM the chip runs after EnableBasicSoftwareAPM.</summary>
    EnterInterfaceWithBasicSoftwareAPM
  }
}
