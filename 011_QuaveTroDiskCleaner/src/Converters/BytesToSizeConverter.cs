using System;
using System.Globalization;
using System.Windows.Data;
using QuaveTro.DiskCleaner.Services;

namespace QuaveTro.DiskCleaner.Converters
{
    /// <summary>A byte count (long) as size text, e.g. 1536 gives "1.5 KB".</summary>
    public class BytesToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is long bytes ? DriveService.FormatSize(bytes) : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
