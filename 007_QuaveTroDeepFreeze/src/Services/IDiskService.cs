using System.Collections.Generic;
using QuaveTro.DeepFreeze.Models;

namespace QuaveTro.DeepFreeze.Services
{
    /// <summary>
    /// 磁盘扫描与控制服务
    /// </summary>
    public interface IDiskService
    {
        /// <summary>
        /// 获取需要用于界面呈现和盘符选择的健康本地硬盘集合
        /// </summary>
        List<DiskItemModel> GetValidDisks();
    }
}
