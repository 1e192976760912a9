// Stand-in for the outside ZWave library: the S2 extensions of one frame.
using System.Collections.Generic;
using ZWave.CommandClasses;

namespace ZWave.Security
{
  /// <summary>
  /// Keeps plain and encrypted S2 extension lists, both starting empty.
  /// </summary>
  public class Extensions
  {
    public IList<COMMAND_CLASS_SECURITY_2.SECURITY_2_MESSAGE_ENCAPSULATION.TVG1> ExtensionsList { get; set; }
    public IList<COMMAND_CLASS_SECURITY_2.SECURITY_2_MESSAGE_ENCAPSULATION.TVG1> EncryptedExtensionsList { get; set; }

    public Extensions()
    {
      ExtensionsList = new List<COMMAND_CLASS_SECURITY_2.SECURITY_2_MESSAGE_ENCAPSULATION.TVG1>();
      EncryptedExtensionsList = new List<COMMAND_CLASS_SECURITY_2.SECURITY_2_MESSAGE_ENCAPSULATION.TVG1>();
    }
  }
}
