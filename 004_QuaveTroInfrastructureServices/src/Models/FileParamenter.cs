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
        /// <summary>文件图标（BitmapImage）；声明为 object，使模型不依赖 WPF 即可加载</summary>
        public object bitmapImage { get; set; }
        public int filesType { get; set; }
    }
}
