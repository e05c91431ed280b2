using UniversalPatchFinder.Audio;

namespace UniversalPatchFinder.Player
{
    /// <summary>
    /// A slice as exported: its sample range and its start in ticks.
    /// </summary>
    public class GeistSlice : AppleLoopSlice
    {
        public int PPQBegin { get; set; }
    }
}
