/*
 * Sends a REINSTALL_ACTIVATION request through the named-pipe client and passes the reply to
 * IsLive.UpdateFromIpc. It then maps the reply's Status string onto a ReInstallStatus value.
 */
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services.IPC;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace QuaveTro.Infrastructure.Services
{
    public class ReinstallActiveService
    {
        /// <summary>
        /// 激活一体化IPC版本
        /// </summary>
        /// <returns></returns>
        public static async Task<ReInstallStatus> TryCheckActivationAsync()
        {
            var res = await NamedPipeClient.SendRequestAsync("REINSTALL_ACTIVATION");
            IsLive.UpdateFromIpc(res);

            // A null reply, or one with no Status field, becomes SERVER_NOT_RUNNING, so an
            // unreachable server yields ServiceNotRunning rather than an exception here.
            var status = res?["Status"]?.ToString() ?? "SERVER_NOT_RUNNING";
            switch (status)
            {
                case "ALREADY_ACTIVATED":
                    return ReInstallStatus.AlreadyActivated;
                case "REINSTALL_SUCCESS":
                    return ReInstallStatus.ReinstallSuccess;
                case "REINSTALL_PENDING":
                // Several server spellings share one outcome: PENDING and REINSTALL_PENDING both
                // give ReinstallPending, and the NoRecord and NetworkError pairs below work the
                // same way.
                case "PENDING":
                    return ReInstallStatus.ReinstallPending;
                case "NOT_FOUND":
                case "REINSTALL_FAIL":
                    return ReInstallStatus.NoRecord;
                case "NETWORK":
                case "NETWORK_ERROR":
                    return ReInstallStatus.NetworkError;
                case "SERVER_NOT_RUNNING":
                    return ReInstallStatus.ServiceNotRunning;
                // Any unknown status (e.g. FAILED when the engine's handler threw) is treated as no
                // usable record, so the user binds the device by hand.
                default:
                    return ReInstallStatus.NoRecord;
            }
        }
    }
}
