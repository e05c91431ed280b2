namespace UniversalPatchFinder.WallpaperEditor
{
    /// <summary>
    /// A font the wallpaper editor offers for its text.
    /// </summary>
    public class TextFont
    {
    }
}
