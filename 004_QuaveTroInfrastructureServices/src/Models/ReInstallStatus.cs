namespace QuaveTro.Infrastructure.Models
{
    /// <summary>
    /// 重装激活查询（REINSTALL_ACTIVATION）的结果，由 ReinstallActiveService 从引擎应答的 Status 映射而来；
    /// 003 的 UserNameViewModel 与 MaskDialog 按同一组名称显示各自的提示。
    /// </summary>
    public enum ReInstallStatus
    {
        /// <summary>ALREADY_ACTIVATED：本机已激活</summary>
        AlreadyActivated,
        /// <summary>REINSTALL_SUCCESS：服务器已有本机记录，已自动激活</summary>
        ReinstallSuccess,
        /// <summary>REINSTALL_PENDING / PENDING：已提交，待审核</summary>
        ReinstallPending,
        /// <summary>NETWORK / NETWORK_ERROR：引擎连不上服务器</summary>
        NetworkError,
        /// <summary>NOT_FOUND / REINSTALL_FAIL 及其他：服务器无本机记录，需首次绑定</summary>
        NoRecord,
        /// <summary>管道无应答：引擎未运行</summary>
        ServiceNotRunning
    }
}
