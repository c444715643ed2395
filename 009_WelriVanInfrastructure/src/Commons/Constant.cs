/*
 * Collects the fixed paths, endpoints and feature switches that the infrastructure and lock-screen
 * code share. The file-storage folders are built by string concatenation from FileStorageDir, so
 * changing that root also moves the custom, shout and software folders. Database locations are
 * resolved once, in static readonly fields: the main database lives under the data folder and the
 * template database sits beside the running executable.
 */
using System;
using System.IO;

namespace WelriVan.Infrastructure.Commons
{
    public class Constant
    {

        /// <summary>
        /// Relative path of the equipment control log endpoint; it has no host part and must be
        /// joined to a base address.
        /// </summary>
        public const string UnLookApi = "/api/v1/bizEquipmentControlLog";
        public const string BaseDownloadDir = @"C:\MG\PCJK\fileStorage\runtime";
        public const string PcjkDataDir = @"C:\MG\PCJK\Data";

        /// <summary>
        /// 文件存储根目录：FileDownloadManager 按类别建子目录（runtime 即 BaseDownloadDir），喊话与自定义文件各有子目录。
        /// </summary>
        public const string FileStorageDir = @"C:\MG\PCJK\fileStorage";
        public const string CustomFileStorageDir = FileStorageDir + @"\custom";
        public const string ShoutFileStorageDir = FileStorageDir + @"\shout";

        /// <summary>
        /// 软件下发目录：安装包在此，下载状态文件（{fileId}.json）在其 States 子目录
        /// </summary>
        public const string SoftwareDir = FileStorageDir + @"\software";

        /// <summary>
        /// 浏览器广告拦截插件目录（Plugin_Manager.bat 所在）
        /// </summary>
        public const string BrowserExtStorageDir = @"C:\MG\PCJK\BrowserExt";

        /// <summary>
        /// 功能开关：托盘菜单的系统还原、广告拦截、安全管理，及文件安全防护服务
        /// </summary>
        public static readonly bool EnableSystemRestoreFeature = true;
        public static readonly bool EnableAdBlockerFeature = true;
        public static readonly bool EnableSecurityManagementFeature = true;
        public static readonly bool EnableFileProtectionFeature = true;

        /// <summary>
        /// BaseDomain is read from EndpointConfig on every access, so ApiBaseUrl follows any change
        /// there; ApiBaseUrl ends with a slash, so callers append paths that have no leading slash.
        /// </summary>
        public static string BaseDomain => EndpointConfig.BaseDomain;
        public static string ApiBaseUrl => $"https://{BaseDomain}/prod-api/";
        /// <summary>
        /// 主数据库文件路径
        /// </summary>
        public static readonly string MainDbFilePath = Path.Combine(PcjkDataDir, "QuaveTroGuanLi.db");

        /// <summary>
        /// 主数据库连接字符串
        /// </summary>
        public static readonly string MainDbConnectionString = $"Data Source={MainDbFilePath};";

        /// <summary>
        /// 模板数据库（随程序发布在输出目录），DatabaseMigrator 据此创建或补齐主数据库
        /// </summary>
        public static readonly string TemplateDbFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuaveTroGuanLi_template.db");

        /// <summary>
        /// Built from AppDomain's base directory, so the template path follows wherever the
        /// executable runs from.
        /// </summary>
        public static readonly string TemplateDbConnectionString = $"Data Source={TemplateDbFilePath};";
    }
}
