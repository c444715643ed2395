/*
 * Total and free disk space as doubles, plus an integer typeint.
 */
namespace WelriVan.Infrastructure.Models
{
    public class DiskInfo
    {
        public int typeint { get; set; }
        public double TotalSizeGB { get; set; }
        public double AvailableFreeSpaceGB { get; set; }
    }
}
