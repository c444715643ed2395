using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.Services
{
    public interface IJunkScanService
    {
        Task<List<JunkCategoryModel>> ScanJunkAsync(IProgress<ScanProgressReport> progressReport, CancellationToken cancellationToken);

        Task<long> CleanJunkAsync(List<JunkCategoryModel> selectedCategories, CancellationToken cancellationToken);
    }
}
