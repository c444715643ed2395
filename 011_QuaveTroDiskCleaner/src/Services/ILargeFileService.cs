using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.Services
{
    public interface ILargeFileService
    {
        Task<List<LargeFileCategoryModel>> ScanLargeFilesAsync(IProgress<ScanProgressReport> progressReport, CancellationToken cancellationToken);

        Task<(int movedCount, long movedBytes)> MigrateFilesAsync(List<LargeFileCategoryModel> selectedCategories, string targetRoot, IProgress<string> progress, CancellationToken cancellationToken);
    }
}
