using System.Collections.Generic;

namespace QuaveTro.Infrastructure.Models
{
    /// <summary>
    /// files.txt 的一行：ID，检测方式，检测类型，路径（Match 为路径的最后一段）
    /// </summary>
    public class FilePath
    {
        public string Id { get; set; }
        public string CheckType { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Match { get; set; }
    }

    public interface IGetFilepath
    {
        List<FilePath> GetFilespath();
    }
}
