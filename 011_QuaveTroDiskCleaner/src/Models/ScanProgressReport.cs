namespace QuaveTro.DiskCleaner.Models
{
    /// <summary>Running state of a scan: the folder being read, and the bytes and files found so far.</summary>
    public class ScanProgressReport
    {
        public string CurrentPath { get; set; }

        public long AccumulatedBytes { get; set; }

        public long ScannedItemsCount { get; set; }
    }
}
