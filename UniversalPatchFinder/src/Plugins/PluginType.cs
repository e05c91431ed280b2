namespace UniversalPatchFinder.Plugins
{
    /// <summary>
    /// A plug-in is a native module or a .NET assembly.
    /// </summary>
    public enum PluginType
    {
        Native,
        DotNet,
    }
}
