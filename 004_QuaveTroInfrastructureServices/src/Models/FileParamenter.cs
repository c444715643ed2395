using System.Windows.Media.Imaging;

namespace QuaveTro.Infrastructure.Models
{
    /// <summary>
    /// 待迁移的文件：Unit 为字节数，UnitStr 为显示用大小，filesType 为文件类型编号
    /// </summary>
    public class FileParamenter
    {
        public string Name { get; set; }
        public long Unit { get; set; }
        public string UnitStr { get; set; }
        public BitmapImage bitmapImage { get; set; }
        public int filesType { get; set; }
    }
}
