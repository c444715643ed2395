/*
 * Pulls device settings from the server with HTTP GETs and turns them into SQL text for the local
 * database, using Newtonsoft JSON parsing. The settings cover command plans, screensaver, website
 * black and white lists, boot-card binding, school name, smart-control modes and disk freeze. Each
 * method builds its URL from the static base address in GlobalStatics.Shttp and calls HttpHelper
 * with a 5000 timeout and the shared retry settings. Results are never written directly: each
 * statement is wrapped in a MyQueueLink2 whose sqljobnumber tells GlobalQueue2's consumer how to
 * run it. Commands meant for the UI become rows in DownCommands tagged with code 215, 505 or 511.
 * Failures are logged through LogerHelper; most methods then return false or just return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Utils;
using Newtonsoft.Json.Linq;

namespace WelriVan.Infrastructure.Services.GetPost
{
    /// <summary>
    /// Stateless apart from the static debug and retry fields below, so every method can be called
    /// from anywhere without an instance.
    /// </summary>
    public class GetFromServer
    {
        /// <summary>
        /// When true, raw response bodies are printed to the console and each parsed command plan
        /// is logged field by field; GetWebsiteControl checks UrlManage.isdebug instead of this
        /// flag.
        /// </summary>
        public static bool isdebug = false;
        /// <summary>
        /// Passed as the retry count to every HttpHelper.GetHttpResponse call in this class,
        /// together with retryInterval and a 5000 timeout.
        /// </summary>
        private static int maxRetryCount = 2;
        private static int retryInterval = 5;

        /// <summary>
        /// 收到503或者开机启动后，客户端向http://xxx/api/v1/bizEquipmentCommandPlan/pc/{id} 发送 get 请求获取指令计划 返回true成功
        /// </summary>
        /// <returns></returns>
        public static bool GetEquipmentConfigurationInformationVORes()
        {
            // With GlobalStatics.islive off, no request is sent and the caller just gets false.
            if (GlobalStatics.islive)
            {
                try
                {
                    // EquipmentConfigurationInformation.EquipmentId is refreshed from
                    // GlobalStatics before the URL is built, so the id in the URL always matches
                    // the current global one.
                    EquipmentConfigurationInformation.EquipmentId = GlobalStatics.equipmentId;
                    string equipmentCommandPlantString = GlobalStatics.Shttp + "api/v1/bizEquipmentCommandPlan/pc/";
                    string equipmentCommandPlanurl =
                        equipmentCommandPlantString + EquipmentConfigurationInformation.EquipmentId;
                    HttpHelper http = new HttpHelper();
                    // A request failure or a body that is not a JSON object throws here or on the
                    // parse below and ends in the outer catch, which logs and returns false.
                    string responseString =
                        http.GetHttpResponse(equipmentCommandPlanurl, 5000, maxRetryCount, retryInterval);

                    if (isdebug)
                    {
                        Console.WriteLine(responseString);
                    }

                    //解析JSON
                    JObject jStr = JObject.Parse(responseString);
                    // Inner try: any error while reading plans or queuing SQL is logged as a
                    // database-write error and returns false; statements queued before the error
                    // stay queued.
                    try
                    {
                        string sqllsit1 = "EquipmentCommandPlanList";
                        string sqlsit1number = "ClearTable";
                        // The ClearTable job is queued ahead of every insert, and before the data
                        // check, so even a response with null data empties
                        // equipmentCommandPlanList.
                        MyQueueLink2 link2 = new MyQueueLink2();

                        link2.sql = sqllsit1;
                        link2.sqljobnumber = sqlsit1number;
                        GlobalQueue2.Enqueue(link2);

                        var Datatoken = jStr["data"];

                        // A JSON null data means no plans: the table is still cleared, DoCron
                        // still runs and the method returns true.
                        if (Datatoken.Type != JTokenType.Null)
                        {
                            LogerHelper.Error("准备解析指令计划", null);

                            // data is re-parsed as a JArray; a value that is not an array throws
                            // into the inner catch.
                            JArray array = JArray.Parse(jStr["data"].ToString());

                            for (int i = 0; i < array.Count; i++)
                            {
                                // Every key read below must exist in the plan object; if one is
                                // absent, ToString on the missing token throws, the remaining
                                // plans are skipped and the method returns false.
                                JObject student = JObject.Parse(array[i].ToString());
                                string id = student["id"].ToString();
                                string planStatus = student["planStatus"].ToString();
                                string commandType = student["commandType"].ToString();
                                string enforce = student["enforce"].ToString();
                                string loopType = student["loopType"].ToString();
                                string loopCron = student["loopCron"].ToString();
                                string taskTime = student["taskTime"].ToString();
                                string orgId = student["orgId"].ToString();
                                string msgContent = student["msgContent"].ToString();
                                string msgPlayModel = student["msgPlayModel"].ToString();
                                string msgPlayTimes = student["msgPlayTimes"].ToString();
                                string fileIds = student["fileIds"].ToString();
                                // createUserId is read as a long and later written unquoted, so a
                                // non-numeric value throws here instead of reaching the SQL.
                                long createUserId = student.Value<long>("createUserId");

                                if (isdebug)
                                {
                                    LogerHelper.Error(
                                        "解析指令计划: id = " + id + ", planStatus = " + planStatus + ", commandType = " +
                                        commandType
                                        + ", enforce = " + enforce + ", loopType = " + loopType + ", loopCron = " +
                                        loopCron + ", taskTime = " + taskTime + ", orgId = " + orgId + ", msgContent = " +
                                        msgContent
                                        + ", msgPlayModel = " + msgPlayModel + ", " + string.Format(
                                            "msgPlayTimes = {0}, fileIds = {1}, createUserId = {2}", msgPlayTimes, fileIds,
                                            createUserId), null);
                                }


                                // Plans stay SERVER unless their commandType is in one of the UI
                                // groups below; the groups are checked in sequence and each only
                                // ever sets UI.
                                string serverorui = "SERVER";
                                // For these types the file id sits after the first '&'. The
                                // branches are tried in order: loopCron when loopType is not "2",
                                // then taskTime, then loopCron when loopType is "2".
                                if (commandType == "6" || commandType == "7" || commandType == "8" ||
                                    commandType == "10" || commandType == "11"
                                    || commandType == "22")
                                {
                                    serverorui = "UI";
                                    // Contains('&') guarantees Split gives at least two parts, so
                                    // con[1] always exists here and in the taskTime branch.
                                    if (!string.IsNullOrEmpty(loopCron) && loopCron.Contains('&') && loopType != "2")
                                    {
                                        string[] con = loopCron.Split('&');
                                        SqlJobs.Getdownfileisexist(con[1]);
                                    }
                                    else if (!string.IsNullOrEmpty(taskTime) && taskTime.Contains('&'))
                                    {
                                        string[] con = taskTime.Split('&');
                                        SqlJobs.Getdownfileisexist(con[1]);
                                    }
                                    else if (!string.IsNullOrEmpty(loopCron) && loopCron.Contains('&') && loopType == "2")
                                    {
                                        // With loopType "2" both the second and fourth '&' parts
                                        // are file ids: "a&b&c&d" checks "b" and then "d"; "a&b"
                                        // checks only "b".
                                        string[] con = loopCron.Split('&');
                                        if (con.Length > 1)
                                        {
                                            SqlJobs.Getdownfileisexist(con[1]);
                                        }

                                        if (con.Length > 3)
                                        {
                                            SqlJobs.Getdownfileisexist(con[3]);
                                        }
                                    }
                                }

                                // Types 12 and 25 allow several file ids in one slot, separated by
                                // commas, so each id is checked on its own.
                                if (commandType == "12" || commandType == "25")
                                {
                                    serverorui = "UI";
                                    if (!string.IsNullOrEmpty(loopCron) && loopCron.Contains('&') && loopType != "2")
                                    {
                                        string[] con = loopCron.Split('&');
                                        // Example: loopCron "t&3,4" gives con[1] = "3,4", which is
                                        // split so ids "3" and "4" are each passed to
                                        // SqlJobs.Getdownfileisexist.
                                        if (con[1].Contains(','))
                                        {
                                            string[] fileids = con[1].Split(',');
                                            foreach (string str in fileids)
                                            {
                                                SqlJobs.Getdownfileisexist(str);
                                            }
                                        }
                                        else
                                        {
                                            SqlJobs.Getdownfileisexist(con[1]);
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(taskTime) && taskTime.Contains('&'))
                                    {
                                        string[] con = taskTime.Split('&');
                                        if (con[1].Contains(','))
                                        {
                                            string[] fileids = con[1].Split(',');
                                            foreach (string str in fileids)
                                            {
                                                SqlJobs.Getdownfileisexist(str);
                                            }
                                        }
                                        else
                                        {
                                            SqlJobs.Getdownfileisexist(con[1]);
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(loopCron) && loopCron.Contains('&') && loopType == "2")
                                    {
                                        // With loopType "2" the cron holds several '|'-separated
                                        // segments, each laid out like the single-segment form.
                                        // Example: "a&1,2&b&5|c&3" checks 1, 2 and 5 from the
                                        // first segment and 3 from the second.
                                        string[] con1 = loopCron.Split('|');
                                        foreach (var s1 in con1)
                                        {
                                            string[] con = s1.Split('&');
                                            // Segments without an '&' give a one-element array and
                                            // are skipped; the fourth part is read only when it
                                            // exists.
                                            if (con.Length >= 2)
                                            {
                                                string firstid = con[1];
                                                string[] fileids = firstid.Contains(',')
                                                    ? firstid.Split(',')
                                                    : new string[] { firstid };
                                                foreach (string str in fileids)
                                                {
                                                    SqlJobs.Getdownfileisexist(str);
                                                }
                                            }

                                            if (con.Length > 3)
                                            {
                                                string[] dayfiles = con[3].Split(',');
                                                foreach (string dayfile in dayfiles)
                                                {
                                                    SqlJobs.Getdownfileisexist(dayfile);
                                                }
                                            }
                                        }
                                    }
                                }
                                //logo图片增删改查及设置只推送组织下所有电脑的UI
                                if (commandType == "2" || commandType == "3" || commandType == "4" || commandType == "5" ||
                                    commandType == "21" || commandType == "30")
                                {
                                    // These types are marked UI for the insert but trigger no file
                                    // checks.
                                    serverorui = "UI";

                                }

                                // Every text value goes through EscapeSql so that an embedded
                                // quote cannot end the literal; serverorui comes only from the two
                                // fixed words and createUserId is numeric, so both are inserted as
                                // they are.
                                var sql =
                                    @"INSERT INTO equipmentCommandPlanList
                                                    (id,planStatus,commandType,enforce,
                                                    loopType, loopCron, taskTime, orgId, msgContent, msgPlayModel,
                                                    msgPlayTimes,fileIds,serverorui,createUserId)
                                                    VALUES
                                                    ('" + EscapeSql(id) + "','" + EscapeSql(planStatus) + "','" + EscapeSql(commandType) + "','" +
                                    EscapeSql(enforce) +
                                    "','" + EscapeSql(loopType) + "','" + EscapeSql(loopCron) + "','" + EscapeSql(taskTime) + "','" + EscapeSql(orgId) + "','" + EscapeSql(msgContent) + "','" + EscapeSql(msgPlayModel) + "','" + EscapeSql(msgPlayTimes) + "','" + EscapeSql(fileIds) + "','" + serverorui + "'," + createUserId.ToString() + ")";
                                
                                // One InSertSql job per plan, queued after the ClearTable job from
                                // above.
                                MyQueueLink2 link2Sql = new MyQueueLink2();
                                link2Sql.sql = sql;
                                link2Sql.sqljobnumber = "InSertSql";
                                GlobalQueue2.Enqueue(link2Sql);
                            }
                        }
                        // CheckCron.DoCron is called once every plan has been queued, and also
                        // when data was null.
                        CheckCron.DoCron();
                        Console.WriteLine("收到503或者开机启动后，向指令计划接口获取数据成功");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogerHelper.Error("写入数据库equipmentCommandPlanList错误" + ex, null);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogerHelper.Error("客户端获取指令计划错误" + ex, null);
                    return false;
                }
            }
            return false;
        }

        

        /// <summary>
        /// 客户端向http://<服务器>/api/v1/bizSysConfigScreensaver/{equipmentId}发送get请求
        /// 查询屏保配置信息并写入数据库
        /// </summary>
        /// <param name="equipmentId"></param>
        public static void GetScreenProSetting(string equipmentId)
        {
            try
            {
                // The URL is the base address, the screensaver path and the equipmentId argument,
                // which is appended unescaped.
                string screenProSettingUrl = GlobalStatics.Shttp + "api/v1/bizSysConfigScreensaver/";
                string hqscreenProSettingUrl = screenProSettingUrl + equipmentId;

                HttpHelper http = new HttpHelper();
                string responseString =
                    http.GetHttpResponse(hqscreenProSettingUrl, 5000, maxRetryCount, retryInterval);

                if (isdebug)
                {
                    Console.WriteLine(responseString);
                }

                //解析JSO
                JObject jStr = JObject.Parse(responseString);
                var data = jStr.SelectToken("data");
                // A missing, null or empty data returns without queuing anything and without
                // logging.
                if (data == null || data.Type == JTokenType.Null || !data.HasValues)
                {
                    return;
                }

                JArray array = JArray.Parse(jStr["data"].ToString());
                for (int i = 0; i < array.Count; i++)
                {
                    // Every listed key must be present, and fileIds must be a JSON array or the
                    // cast below throws; either error lands in the catch at the end.
                    JObject student = JObject.Parse(array[i].ToString());
                    string id = student["id"].ToString();
                    string showType = student["showType"].ToString();
                    string intervalTime = student["intervalTime"].ToString();
                    string fileIds = student["fileIds"].ToString();
                    string autoScreensaverTime = student["autoScreensaverTime"].ToString();
                    string indateType = student["indateType"].ToString();
                    string indateCustomStart = student["indateCustomStart"].ToString();
                    string indateCustomEnd = student["indateCustomEnd"].ToString();

                    string tsfileids = "";
                    JToken fidtoken = student["fileIds"];
                    JArray fidarray = (JArray)fidtoken;
                    List<string> fidlist = new List<string>();
                    foreach (JToken item in fidarray)
                    {
                        string files = item.ToString();
                        fidlist.Add(files);
                    }

                    // The file ids are joined with commas, e.g. ["a","b"] becomes "a,b"; an empty
                    // array gives "".
                    tsfileids = string.Join(",", fidlist);

                    string indateCustom = "";
                    // indateType "0" sends the single value "0"; any other type sends the custom
                    // start and end joined by a comma.
                    if (indateType=="0")
                    {
                        indateCustom = "0";
                    }
                    else
                    {
                        indateCustom = indateCustomStart + "," + indateCustomEnd;
                    }
                    int entityId = (int)Convert.ToInt64(student["id"]);
                    MyQueueLink1 link1 = new MyQueueLink1();
                    link1.id = entityId;
                    link1.Code = "215";
                    // The payload is five '/'-separated fields: file ids, showType, intervalTime,
                    // autoScreensaverTime and the validity part. Example: "a,b/1/10/300/0".
                    link1.msg = tsfileids + "/" + showType + "/" + intervalTime+"/"+autoScreensaverTime+"/"+indateCustom;
                    link1.sendId = "";
                    link1.receiveId = "";

                    // The row is written to DownCommands every time; the command poll
                    // (SqlJobs.GetCommandsnow) hands it to GlobalQueue1 with the row's own id.
                    string sql = "INSERT INTO DownCommands (code, msg, sendId, receiveId) VALUES ('215','" + EscapeSql(link1.msg) + "','" + GlobalStatics.sendId + "','" + GlobalStatics.receiveId + "');";
                    GlobalQueue2.Enqueue(new MyQueueLink2() { sql = sql, sqljobnumber = "InSertSql" });
                    // The loop always stops after the first element, so only the first screensaver
                    // entry in data is used.
                    break;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; as the method returns void, the caller cannot tell
                // whether anything was queued.
                LogerHelper.Error("查询屏保设置信息" + ex, null);
            }
        }

        /// <summary>
        /// 客户端向http://<服务器>/api/v1/bizWebsiteControl/equipment 发送get请求获取黑白网络名单
        /// </summary>
        public static bool GetWebsiteControl()
        {
            try
            {
                EquipmentConfigurationInformation.EquipmentId = GlobalStatics.equipmentId;
                // The org check uses the Length of GlobalStatics.orgIdArr, but the URL below uses
                // GlobalStatics.orgId.
                if (GlobalStatics.orgIdArr.Length != 19)
                {
                    LogerHelper.Error("GetWebsiteControl顶级组织id值不等于19位", null);
                    return false;
                }

                string url = GlobalStatics.Shttp + "api/v1/bizWebsiteControl/equipment/" + GlobalStatics.orgId;
                HttpHelper http = new HttpHelper();
                string responseString = http.GetHttpResponse(url, 5000, maxRetryCount, retryInterval);

                if (UrlManage.isdebug)
                {
                    Console.WriteLine(responseString);
                }

                // JObject.Parse throws rather than returning null, so UrlManage.ClearNetUrllist
                // runs whenever the body parses, before data is read. If reading data then fails,
                // the clear has still happened and the method returns false.
                JObject json = JObject.Parse(responseString);
                if (json != null)
                {
                    UrlManage.ClearNetUrllist();
                }
                //解析JSON

                try
                {
                    // The rows get ids 1, 2, 3 … in response order, e.g. the third entry is
                    // inserted with id 3.
                    JArray array = JArray.Parse(json["data"].ToString());
                    for (int i = 0; i < array.Count; i++)
                    {
                        JObject websiteControl = JObject.Parse(array[i].ToString());
                        string websiteName = websiteControl["websiteName"].ToString();
                        string Url = websiteControl["websiteUrl"].ToString();
                        // Only the host from UrlUtils.GetPureHost is stored in websiteUrl, not the
                        // full URL that was received.
                        string Urlhost = UrlUtils.GetPureHost(Url);
                        string controlType = websiteControl["controlType"].ToString();

                        string sql = string.Format(
                            "INSERT INTO NetUrllist (id, websiteName,websiteUrl, controlType) VALUES ({0},'{1}','{2}','{3}')",
                            i + 1, EscapeSql(websiteName), EscapeSql(Urlhost), EscapeSql(controlType));
                        GlobalQueue2.Enqueue(new MyQueueLink2() { sql = sql, sqljobnumber = "InSertSql" });
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    LogerHelper.Error("黑白网络名单写数据库" + ex, null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("客户端获取黑白网络名单" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// 客户端向http://<服务器>/api/v1/bizEquipmentCard/pc/{equipmentId} 发送 get请求获取设备是否绑定开机卡信息
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        public static bool GetEquipmentCard(string equipmentId)
        {
            try
            {
                string url = GlobalStatics.Shttp + "api/v1/bizEquipmentCard/pc/";
                string Equipmentcardurl = url + equipmentId;

                HttpHelper http = new HttpHelper();
                string responseString =
                    http.GetHttpResponse(Equipmentcardurl, 5000, maxRetryCount, retryInterval);

                if (isdebug)
                {
                    Console.WriteLine(responseString);
                }

                JObject json = JObject.Parse(responseString);
                // data is stored as whatever text it holds; a missing data key makes ToString
                // throw and the method return false.
                string bindCode = json["data"].ToString();

                string Count = "SELECT COUNT(*) FROM PCUptimeCard";
                // The equipment id is inserted unquoted, while bindCode is escaped and quoted.
                string Insert = "INSERT INTO PCUptimeCard (equipmentId,isBind) VALUES (" + GlobalStatics.equipmentId +
                                ",'" + EscapeSql(bindCode) + "') ";
                // This UPDATE has no WHERE clause, so it sets isBind on every row of PCUptimeCard.
                string update = "UPDATE PCUptimeCard set isBind='" + EscapeSql(bindCode) + "'";

                MyQueueLink2 queueLink = new MyQueueLink2();
                // Three statements travel as one queue item separated by '#', in the order count,
                // insert, update; the job number tells the consumer how to handle them.
                queueLink.sql = Count + "#" + Insert + "#" + update;
                queueLink.sqljobnumber = "IFInSertOrUpdataEquipmentCard";
                GlobalQueue2.Enqueue(queueLink);

                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取设备是否绑定开机卡信息" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// 客户端向http://<服务器>/api/v1/bizSchool/{orgId} 发送 get请求获取学校名称
        /// </summary>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public static bool GetSchoolname(string orgId)
        {
            try
            {
                string url = GlobalStatics.Shttp + "api/v1/bizSchool/";
                string Equipmentcardurl = url + orgId;

                HttpHelper http = new HttpHelper();
                string responseString =
                    http.GetHttpResponse(Equipmentcardurl, 5000, maxRetryCount, retryInterval);

                if (isdebug)
                {
                    Console.WriteLine(responseString);
                }

                //解析JSO
                JObject jStr = JObject.Parse(responseString);
                var data = jStr.SelectToken("data");
                // Unlike GetEquipmentCard, a missing, null or empty data returns false here, with
                // nothing queued.
                if (data == null || data.Type == JTokenType.Null || !data.HasValues)
                {
                    return false;
                }

                // Only abbrName is stored; a data object without it throws and returns false.
                string abbrname = jStr["data"]["abbrName"].ToString();

                // The first statement selects schoolName instead of counting, and the job number
                // below differs from the card job's, so the consumer can treat the two cases
                // differently.
                string Count = "SELECT schoolName FROM PCUptimeCard LIMIT 1;";
                string Insert = "INSERT INTO PCUptimeCard (schoolName) VALUES ('" + EscapeSql(abbrname) + "') ";
                string update = "UPDATE PCUptimeCard set schoolName='" + EscapeSql(abbrname) + "'";

                MyQueueLink2 queueLink = new MyQueueLink2();
                queueLink.sql = Count + "#" + Insert + "#" + update;
                queueLink.sqljobnumber = "IFInSertOrUpdataEquipmentCardSchoolName";
                GlobalQueue2.Enqueue(queueLink);

                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取设备是否绑定开机卡信息" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// 客户端根据组织id向http://<服务器>/api/v1/bizSysConfig/version2/{orgId} 发送 get请求获取辅助，锁屏，自动化，节能，息屏设置信息
        /// 各模式的高级设置写入SysConfigAdvanced表，其余设置以505指令写入DownCommands表推送给UI
        /// 模式时间为空或为 "0" 时使用默认值 5000000000
        /// </summary>
        public static void GetIntelligentControl(string orgId)
        {
            // A blank or null orgId is logged and nothing is requested.
            if (string.IsNullOrWhiteSpace(orgId))
            {
                LogerHelper.Error("根据组织id查询智慧管控设置信息,组织id为空字符串或者null", null);
                return;
            }

            try
            {
                string url = GlobalStatics.Shttp + "api/v1/bizSysConfig/version2/" + orgId;
                HttpHelper http = new HttpHelper();
                string raw = http.GetHttpResponse(url, 5000, maxRetryCount, retryInterval);
                if (isdebug) Console.WriteLine(raw);

                JObject json = JObject.Parse(raw);
                var data = json["data"];
                // A missing or empty data returns silently; no 505 rows or SysConfigAdvanced
                // upserts are queued.
                if (data == null || !data.HasValues) return;

                string sysConfigId = data["id"]?.ToString() ?? "";
                // One local timestamp is shared by all four mode upserts from this call.
                string refreshTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // The two on/off flags default to "0" when absent; the passwords default to null,
                // so the later checks skip them.
                string thirdpartyassistant = data["assistant"]?.ToString() ?? "0";
                string thirdpartylockScreen = data["lockScreen"]?.ToString() ?? "0";
                string lockScreenPassword = data["lockScreenPassword"]?.ToString() ?? null; // 锁屏密码
                string icePwd = data["icePwd"]?.ToString() ?? null; // 冰点密码
                string managerExitPassword = data["managerExitPassword"]?.ToString() ?? null;// 管理员密码
                string lockScreenNetworkEffect = data["lockScreenNetworkEffect"]?.ToString();

                // Example: autoMode "1" with autoModeTime "0" or blank sends
                // "autoMode-1|autoModeTime-5000000000"; a time of "30" sends
                // "autoMode-1|autoModeTime-30".
                string _default = "5000000000";

                //  运算存表 + 构建 osarray
                os("assistant-" + thirdpartyassistant);
                os("lockScreen-" + thirdpartylockScreen);

                // Each entry holds the mode name, its on/off flag (default "0"), its raw time
                // (null if absent) and its advanced-settings token (null if absent).
                var advList = new (string Name, string Flag, string Time, JToken Adv)[]
                {
                    ("autoMode",           data["autoMode"]?.ToString() ?? "0",              data["autoModeTime"]?.ToString(),           data["autoAdvancedSettings"]),
                    ("energySavingMode",   data["energySavingMode"]?.ToString() ?? "0",      data["energySavingModeTime"]?.ToString(),   data["energySavingAdvancedSettings"]),
                    ("lockScreenMode",     data["lockScreenMode"]?.ToString() ?? "0",        data["lockScreenModeTime"]?.ToString(),     data["lockScreenAdvancedSettings"]),
                    ("screenOffMode",      data["screenOffMode"]?.ToString() ?? "0",         data["screenOffModeTime"]?.ToString(),      data["screenOffAdvancedSettings"])
                };

                foreach (var modeName in advList)
                {
                    string computedAddTime = string.IsNullOrWhiteSpace(modeName.Time) || modeName.Time == "0" ? _default : modeName.Time;
                    
                    // For each mode the SysConfigAdvanced upsert is queued before its 505 row.
                    OnSetMode(modeName.Name, modeName.Adv, sysConfigId, refreshTime, orgId);

                    os(modeName.Name + "-" + modeName.Flag + "|" + modeName.Name + "Time-" + computedAddTime);
                }
                
                // 密码/密码网络
                 if (!string.IsNullOrWhiteSpace(lockScreenPassword)) os("lockScreenPassword-" + lockScreenPassword);
                 if (!string.IsNullOrWhiteSpace(icePwd)) os("icePwd-" + icePwd); // 冰点设置
                 if (!string.IsNullOrWhiteSpace(lockScreenNetworkEffect)) os("lockScreenNetworkEffect-" + lockScreenNetworkEffect);
                 // managerExitPassword is only checked for null, so an empty string is still sent;
                 // the other three entries are skipped when blank.
                 if ((managerExitPassword != null)) os("managerExitPassword-" + managerExitPassword);//管理员退出密码
            }
            catch (Exception ex)
            {
                LogerHelper.Error("GetIntelligentControl 异常：" + ex, null);
            }
        }

        /// <summary>
        /// Stores msg as a 505 row in DownCommands aimed at the UI. Only msg is escaped; sendId and
        /// receiveId come from GlobalStatics as they are.
        /// </summary>
        internal static void os(string msg) // 推送队列
        {
            string sql = "INSERT INTO DownCommands (code,msg,sendId,receiveId,serverorui) VALUES ('505','" + EscapeSql(msg) +
                         "','" + GlobalStatics.sendId + "','" + GlobalStatics.receiveId + "','UI');";
            GlobalQueue2.Enqueue(new MyQueueLink2() { sql = sql, sqljobnumber = "InSertSql" });
        }

        /// <summary>
        /// 补充模式字段
        /// </summary>
        /// <param name="modeName"></param>
        /// <param name="adv"></param>
        /// <param name="sysConfigId"></param>
        /// <param name="refreshTime"></param>
        /// <param name="orgId"></param>
        private static void OnSetMode(string modeName, JToken adv, string sysConfigId, string refreshTime, string orgId)
        {
            // A null adv, or missing keys, gives the defaults: advanced off ("0"), loopType "0"
            // and empty cron and task time.
            string setting  = adv?["setting"]?.ToString()  ?? "0";
            string loopType = adv?["loopType"]?.ToString() ?? "0";
            string loopCron = adv?["loopCron"]?.ToString() ?? "";
            string taskTime = adv?["taskTime"]?.ToString() ?? "";

            // setting and loopType go into the SQL unquoted, so any value that is not a whole
            // number is replaced by "0". Example: a JSON true becomes "True", fails TryParse, and
            // "0" is written.
            if (!long.TryParse(setting, out _)) setting = "0";
            if (!long.TryParse(loopType, out _)) loopType = "0";

            // Rows are keyed by modeName and orgId. modeName is not escaped; it comes only from
            // the fixed names in GetIntelligentControl.
            string Count  = $"SELECT COUNT(*) FROM SysConfigAdvanced WHERE modeName='{modeName}' AND orgId='{EscapeSql(orgId)}'";
            string Insert = $@"
                                    INSERT INTO SysConfigAdvanced
                                        (sysConfigId, modeName, isAdvanced, loopType, loopCron, taskTime, orgId, refreshTime)
                                        VALUES
                                        ('{EscapeSql(sysConfigId)}', '{modeName}', {setting}, {loopType}, '{EscapeSql(loopCron)}', '{EscapeSql(taskTime)}', '{EscapeSql(orgId)}', '{refreshTime}');";
            string Update = $@"
                                    UPDATE SysConfigAdvanced SET
                                        sysConfigId = '{EscapeSql(sysConfigId)}',
                                        isAdvanced  = {setting},
                                        loopType    = {loopType},
                                        loopCron    = '{EscapeSql(loopCron)}',
                                        taskTime    = '{EscapeSql(taskTime)}',
                                        refreshTime = '{refreshTime}'
                                    WHERE modeName='{modeName}' AND orgId='{EscapeSql(orgId)}';";

            // Count, insert and update go as one '#'-separated item under the TryInsertOrUpdate
            // job.
            string sql = Count + "#" + Insert + "#" + Update;
            GlobalQueue2.Enqueue(new MyQueueLink2() { sql = sql, sqljobnumber = "TryInsertOrUpdate" });
        }

        /// <summary>
        /// http://<服务器>/api/v1/diskInformation/unauthenticated/{id}
        /// 请求是否开启冰点，将结果修改之后写入blockMsg表之后，压入前端返回消息队列中返回给前端
        /// </summary>
        /// <param name="equipmentId"></param>
        public static void GetIceMsg(string equipmentId)
        {
            try
            {
                // A null or empty equipmentId is logged and no request is sent.
                if (equipmentId == ""||equipmentId==null)
                {
                    LogerHelper.Error("查询前端冰点修改，equipmentId为null", null);
                    return;
                }
                
                string url = GlobalStatics.Shttp + "api/v1/diskInformation/unauthenticated/";
                string Equipmentblockurl = url + equipmentId;

                HttpHelper http = new HttpHelper();
                string responseString =
                    http.GetHttpResponse(Equipmentblockurl, 5000, maxRetryCount, retryInterval);

                if (isdebug)
                {
                    Console.WriteLine(responseString);
                }


                //添加onoff为1的数据到新列
                List<string> onoff1s = new List<string>();

                string[] DiskName = null;
                string AddMsg = "";
                // The local freeze state is read before the response is parsed; it is a
                // ';'-separated list of drive letters, split below. flag starts at "-1" for the
                // case where both sides are non-empty.
                string BlockMsg = DiskMsgHelp.GetIceDiskName();
                string flag = "-1";

                //解析JSON
                JObject jStr = JObject.Parse(responseString);
                var data = jStr["data"];
                // A JSON null data is logged and nothing is queued; a missing data key throws and
                // is caught at the end.
                if (data.Type == JTokenType.Null)
                {
                    LogerHelper.Error("根据id查询冰点设置，获取数据为空", null);
                    return;
                }

                JArray array = JArray.Parse(jStr["data"].ToString());
                for (int i = 0; i < array.Count; i++)
                {
                    JObject student = JObject.Parse(array[i].ToString());
                    string onOff = student["onOff"].ToString();
                    string diskDrive = student["diskDrive"].ToString();

                    // Only entries with onOff "1" count. diskDrive "1" to "9" map to letters C to
                    // K; any other value is logged and left out.
                    if (onOff == "1")
                    {
                        switch (diskDrive)
                        {
                            case "1":
                                onoff1s.Add("C");
                                break;
                            case "2":
                                onoff1s.Add("D");
                                break;
                            case "3":
                                onoff1s.Add("E");
                                break;
                            case "4":
                                onoff1s.Add("F");
                                break;
                            case "5":
                                onoff1s.Add("G");
                                break;
                            case "6":
                                onoff1s.Add("H");
                                break;
                            case "7":
                                onoff1s.Add("I");
                                break;
                            case "8":
                                onoff1s.Add("J");
                                break;
                            case "9":
                                onoff1s.Add("K");
                                break;
                            default:
                                LogerHelper.Error("磁盘超过9个，需要特殊处理", null);
                                break;
                        }
                    }
                }

                //将本地冰点设置转变为数组

                if (BlockMsg != "")
                {
                    // Empty pieces are removed, so "C;D;" gives ["C","D"]; an empty BlockMsg
                    // leaves DiskName null.
                    DiskName = BlockMsg.Split(';').Where(s => !string.IsNullOrEmpty(s)).ToArray();
                }

                //比较本地磁盘和服务端磁盘是否相同,不用修改
                var isEquals = AreArraysEquivalent(DiskName ?? new string[0], onoff1s.ToArray());
                if (isEquals)
                {
                    Console.WriteLine("与数据库相同数据，无需更改");
                    return;
                }
                else
                {
                    // Local none and server some gives the server list with "-3". Local some and
                    // server none gives an empty list with "-2". Any other difference gives the
                    // list with "-1". Example: local "C;" and server C, D give "C;D;-1".
                    if (DiskName == null && onoff1s.Count != 0)
                    {
                        AddMsg = string.Join(";", onoff1s.ToArray()) + ";";
                        flag = "-3";
                    }
                    else if (DiskName != null && onoff1s.Count == 0)
                    {
                        flag = "-2";
                    }
                    else
                    {
                        AddMsg = string.Join(";", onoff1s.ToArray()) + ";";
                    }

                    //压入剪切队列
                    var sql = "INSERT INTO DownCommands (code, msg, sendId, receiveId,serverorui) VALUES ('511','" + AddMsg + flag +
                                 "','" + GlobalStatics.sendId + "','" + GlobalStatics.receiveId + "','UI');";
                    GlobalQueue2.Enqueue(new MyQueueLink2() { sql = sql, sqljobnumber = "InSertSql" });
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("查询前端冰点修改设置 错误" + ex, null);
            }
        }

        /// <summary>
        /// 定义一个方法来比较两个数组是否等价（不考虑顺序）
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        static bool AreArraysEquivalent(string[] a, string[] b)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            // Compares the arrays as sets: order and repeats are ignored, so ["C","C","D"] and
            // ["D","C"] are equivalent.
            return a.All(element => b.Contains(element)) && b.All(element => a.Contains(element));
        }
        
        /// <summary>
        /// Adds to GlobalQueue3 only if no queued item already has the same webnumber (under the queue's lock, which its
        /// consumer takes too).
        /// </summary>
        public static void EnqueueIfNotExists(string webnumber, string data=""  )
        {
            // Only webnumber is compared: if an item with that webnumber is already waiting, the
            // call does nothing, even when data differs.
            lock (GlobalQueue3.queue)
            if (!GlobalQueue3.queue.Any(q => q.webnumber == webnumber))
            {
                GlobalQueue3.queue.Enqueue(new MyQueueLink3(){data = data, webnumber = webnumber});
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so it's becomes it''s inside a SQL literal. A null input
            // returns null, which string concatenation treats as an empty string.
            return value?.Replace("'", "''");
        }
    }
}
