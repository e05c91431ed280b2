namespace UniversalPatchFinder.Player
{
    /// <summary>
    /// A slice of an ACID loop: its number and its start as a sample position.
    /// </summary>
    public class ACIDSlice
    {
        public long Samplepos { get; set; }
        public int Id { get; set; }
    }
}
