// Stand-in for the outside ZWave library: kinds of wake-up beam records.
namespace ZWave.ZnifferApplication.Enums
{
    /// <summary>
    /// Two naming styles for the same three kinds: a beam fragment (counted into runs),
    /// the start of a beam sequence and its end (which takes the start's speed).
    /// </summary>
    public enum WakeUpBeamTypes : byte
    {
        NONE = 0,
        Beam = NONE,
        FIRST_BEAM = 1,
        WakeUpStart = FIRST_BEAM,
        ENTRY_BEAM = 2,
        WakeUpStop = ENTRY_BEAM
    }
}
