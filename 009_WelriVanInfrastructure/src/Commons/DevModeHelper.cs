namespace WelriVan.Infrastructure.Commons
{
    /// <summary>
    /// Same flag as AppConfig.IsDevMode, under the name the migrator uses.
    /// </summary>
    public static class DevModeHelper
    {
        public static bool IsDevMode => AppConfig.IsDevMode;
    }
}
