namespace QuaveTro.DiskCleaner.Models
{
    /// <summary>The five junk categories, in the order the scan lists them.</summary>
    public enum JunkType
    {
        RecycleBin,
        SystemTempAndUpdates,
        SystemLogsAndWer,
        SystemBackup,
        SoftwareCaches
    }
}
