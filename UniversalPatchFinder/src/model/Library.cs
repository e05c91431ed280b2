namespace UniversalPatchFinder.model
{
    /// <summary>
    /// A library of patches.
    /// </summary>
    public class Library : Entity
    {
    }
}
