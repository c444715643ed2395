/*
 * Posts one control-log record for this device to the server's equipment control log endpoint. It
 * reads equipmentId and orgId from the DeviceActivation row with id 1, builds a JSON body by
 * string concatenation with commandType 23, and gives the POST two seconds. Every failure path
 * returns false instead of throwing, including a missing row, a timeout or an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Services.SQLite;
using WelriVan.Infrastructure.Utils;

namespace LockScreen.Services;

internal class ReportLogService
{
    public static async System.Threading.Tasks.Task<bool> SendReportAsync()
    {
        try
        {
            // ApiBaseUrl ends with "/prod-api/", so this relative path joins it without a doubled
            // slash.
            string url = Constant.ApiBaseUrl + "api/v1/bizEquipmentControlLog";

            // The ids the activation keeps (DeviceActivation row 1).
            object[]? firstRow = SQLiteHelper.GetFirstRowAsArray("SELECT equipmentId, orgId FROM DeviceActivation WHERE id = 1;");

            if (firstRow != null)
            {
                string commandType = "23";
                // A NULL column becomes null here; concatenating null adds nothing, so it appears
                // in the body as an empty string, for example "equipmentId":"".
                string equipmentId = firstRow[0]?.ToString()!;
                string orgId = firstRow[1]?.ToString()!;

                string requestBody = @"{""commandType"":""" + commandType+ @""",""equipmentId"":""" + equipmentId + @""",""orgId"":""" + orgId + @"""}";

                CancellationTokenSource cts = new CancellationTokenSource();
                // The token is handed to SendPostAsync; a resulting OperationCanceledException is
                // caught and reported as false, like any other error.
                cts.CancelAfter(2000);

                try
                {
                    await HttpRequest.SendPostAsync(url, requestBody, cts.Token);
                    return true;
                }
                catch (OperationCanceledException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // With no activation row, nothing is sent and false is returned.
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
