namespace ZWaveZniffer.Enums
{
  /// <summary>
  /// Result of a firmware update; OK and NoError are the same value.
  /// </summary>
  public enum ExitCodes
  {
    NoError = 0,
    OK = NoError,
    ErrorCrcInvalid,
    ErrorCantSetProgrammingMode,
    ErrorCantDetectDevice,
    ErrorCantReadNvr,
    ErrorCantWriteNvr,
    ErrorCantLockBitsRead,
    ErrorCantLockBitsSet,
    ErrorCantEraseFlash,
    ErrorCantReadFlash,
    ErrorCantWriteFlash,
    ErrorCantCompareFlash,
    ErrorCheckCrcFailed
  }
}
