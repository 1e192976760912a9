// Stand-in for the outside ZWave library: the results of the chip programmer's operations.
namespace ZWave.ProgrammerApplication.Operations
{
  public class ProgrammerResult
  {
    public ProgrammerResult(bool isOk)
    {
      this.IsOk = isOk;
    }

    public bool IsOk { get; private set; }

    public static implicit operator bool(ProgrammerResult result)
    {
      return result != null && result.IsOk;
    }
  }

  public class ProgrammerResult<T> : ProgrammerResult
  {
    public ProgrammerResult(bool isOk, T value)
      : base(isOk)
    {
      this.Value = value;
    }

    public T Value { get; private set; }
  }
}
