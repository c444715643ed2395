using System;
using System.IO;

namespace WelriVan.Infrastructure.Services
{
    public class fileClean
    {
        public void ClearFolder(string folderPath)
        {
            try
            {
                // 检查文件夹是否存在
                if (!Directory.Exists(folderPath))
                {
                    Console.WriteLine("指定的路径不存在");
                    return;
                }

                // 获取文件夹的信息
                DirectoryInfo directory = new DirectoryInfo(folderPath);

                // 如果文件夹存在只读属性，则移除只读属性
                if (directory.Attributes.HasFlag(FileAttributes.ReadOnly))
                {
                    directory.Attributes &= ~FileAttributes.ReadOnly;
                }

                // 删除文件夹中的所有文件
                foreach (var file in directory.GetFiles())
                {
                    // 如果文件是只读的，则移除只读属性
                    file.Attributes &= ~FileAttributes.ReadOnly;

                    // 删除文件
                    file.Delete();
                }

                // 递归删除子文件夹及其内容
                foreach (var subDir in directory.GetDirectories())
                {
                    ClearFolder(subDir.FullName);
                    subDir.Delete(); // 删除空文件夹
                }

                Console.WriteLine("文件夹清理完成。");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }
    }
}
