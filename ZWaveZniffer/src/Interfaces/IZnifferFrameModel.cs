using ZWave.Xml.Application;
using ZWave.ZnifferApplication;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Details of one frame: decryption state and error, decrypted info tree, and two command class
  /// arrays.
  /// </summary>
  public interface IZnifferFrameModel
  {
    /// <summary>
    /// Gets or sets a value indicating whether this instance is decrypted.
    /// </summary>
    /// <value><c>true</c> if this instance is decrypted; otherwise, <c>false</c>.</value>
    bool IsDecrypted { get; set; }
    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    /// <value>The error message.</value>
    string ErrorMessage { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance has encrypted content.
    /// </summary>
    /// <value><c>true</c> if this instance has encrypted content; otherwise, <c>false</c>.</value>
    bool HasEncryptedContent { get; set; }
    /// <summary>
    /// Gets or sets the decrypted info.
    /// </summary>
    /// <value>The decrypted info.</value>
    StringFamilyTree[] DecryptedInfo { get; set; }
    /// <summary>
    /// Gets or sets the decrypted info caption.
    /// </summary>
    /// <value>The decrypted info caption.</value>
    string DecryptedInfoCaption { get; set; }
    /// <value>The data item.</value>
    DataItem DataItem { get; set; }
    /// <value>The command class objects.</value>
    CommandClassValue[] CommandClassObjects { get; set; }
    /// <value>The command class ori objects.</value>
    CommandClassValue[] CommandClassOriObjects { get; set; }
    /// <summary>
    /// Clears the per-frame details so that another DataItem can be shown.
    /// </summary>
    void Reset();
  }
}
