namespace PM.Settings
{
    /// <summary>
    /// Target platforms that EnabledPlugins keeps a plugin list for.
    /// </summary>
    public enum Platform
    {
        iOS,
        tvOS,
        Android,
        Amazon,
        Windows,
        Webplayer
    }
}
