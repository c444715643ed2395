namespace QuaveTro.DiskCleaner.Models
{
    /// <summary>The large files of one user folder; shaped as a junk category (its Type and SafetyTooltip stay unused).</summary>
    public class LargeFileCategoryModel : JunkCategoryModel
    {
    }
}
