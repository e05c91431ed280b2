namespace UniversalPatchFinder.WallpaperEditor
{
    /// <summary>
    /// The settings of one layer of a wallpaper.
    /// </summary>
    public class LayerSettings
    {
    }
}
