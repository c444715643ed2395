namespace WelriVan.Infrastructure.Services.Report
{
    /// <summary>
    /// 上报范围：PAST = 今天之前的数据，TODAY = 今天的数据
    /// </summary>
    public enum ReportTimeRange
    {
        PAST,
        TODAY
    }
}
