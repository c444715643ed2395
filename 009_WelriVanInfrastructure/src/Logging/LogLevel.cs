namespace WelriVan.Infrastructure.Logging
{
    /// <summary>
    /// AppLog 的日志级别
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }
}
