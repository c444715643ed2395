using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.Services
{
    public interface IDriveService
    {
        DriveSpaceInfo GetCDriveSpaceInfo();

        string GetRecommendedTargetDrive();
    }
}
