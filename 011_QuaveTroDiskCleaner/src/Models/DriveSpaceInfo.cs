namespace QuaveTro.DiskCleaner.Models
{
    /// <summary>A drive's sizes as text, plus the used share (0-100) for the capacity bar.</summary>
    public class DriveSpaceInfo
    {
        public string DriveName { get; set; }

        public string TotalSizeFormatted { get; set; }

        public string FreeSizeFormatted { get; set; }

        public string UsedSizeFormatted { get; set; }

        public double UsedPercent { get; set; }
    }
}
