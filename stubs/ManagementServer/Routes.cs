// Stand-in for the management server, written from this program's calls (the real one commands
// other machines and is not rebuilt). This file: the endpoints, one line each, with the caller that
// reads each answer. Every JSON answer is the envelope {code, msg, data} that the callers parse
// (code "00000" is success; "B0001" with a message is the refusal that they tell apart by its text).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManagementServer
{
    public class Request
    {
        public string Method, Path, Key;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public JToken Json;
        public Received Record;
        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;
    }

    public class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json;charset=utf-8";
        public byte[] Body = new byte[0];
        public List<string> Headers = new List<string>();
        /// <summary>When above 0, only so many body bytes are sent before the connection drops.</summary>
        public long CutAfter;
    }

    public static class Routes
    {
        class Route
        {
            public string Method, Pattern;
            public Func<Store, Request, Reply> Handle;
        }

        static Route R(string method, string pattern, Func<Store, Request, Reply> handle) =>
            new Route { Method = method, Pattern = pattern, Handle = handle };

        // "{}" stands for one path segment, handed to the handler as Request.Key.
        static readonly Route[] Table =
        {
            // ActivationManager: apply {equipmentName, mac1} for an org code; approval poll, reinstall and
            // validity check by MAC (data {id, orgId, orgIdArr, orgCode, equipmentName, status}); rename {id, equipmentName}.
            R("POST", "api/v1/bizEquipment/init/{}", Apply),
            R("GET", "api/v1/bizEquipment/mac/{}", (s, r) => s.Devices.TryGetValue(r.Key, out var d) ? Ok(d) : Fail("设备不存在")),
            R("POST", "api/v1/bizEquipment/pc/informationOfEquipment", Information),
            // GetFromServer.
            R("GET", "api/v1/bizEquipmentCommandPlan/pc/{}", (s, r) => List(s.Plans, r.Key)),          // [plan] (ResponseData)
            R("GET", "api/v1/bizSysConfigScreensaver/{}", (s, r) => List(s.Screensavers, r.Key)),     // [{id, showType, intervalTime, fileIds:[…], autoScreensaverTime, indateType, indateCustomStart, indateCustomEnd}]
            R("GET", "api/v1/bizWebsiteControl/equipment/{}", (s, r) => List(s.Websites, r.Key)),     // [{websiteName, websiteUrl, controlType "0" black / "1" white}]
            R("GET", "api/v1/bizEquipmentCard/pc/{}", (s, r) => Value(s.Cards, r.Key, false)),        // true / false: the card is bound
            R("GET", "api/v1/bizSchool/{}", School),                                                   // {abbrName} of the org with this id
            R("GET", "api/v1/bizSysConfig/version2/{}", (s, r) => Value(s.SysConfigs, r.Key, null)),  // {id, assistant, lockScreen, autoMode, autoModeTime, autoAdvancedSettings:{setting, loopType, loopCron, taskTime}, …, icePwd, …}
            R("GET", "api/v1/diskInformation/unauthenticated/{}", (s, r) => List(s.IceDisks, r.Key)), // [{onOff "1", diskDrive "1".."9" (C..K)}]
            // ProcessBlockService: [{id, programName}].
            R("GET", "api/v1/program-interception/pc/list/{}", (s, r) => List(s.BlockedPrograms, r.Key)),
            // DataReportService: the inventory thresholds ({broadbandRate, …, violationWebsiteRestrictionsEnabled}, all keys), then the reports.
            R("GET", "api/v1/equipment/threshold-setting/{}", (s, r) => Value(s.Thresholds, r.Key, null)),
            R("POST", "api/v1/bizEquipmentHealthLog", Recorded),
            R("POST", "api/v1/bizEquipmentErrorLog", Recorded),
            R("GET", "api/v1/bizEquipmentErrorLog/status/ok/{}", Recorded),
            R("POST", "api/v1/risk-monitoring/records/equipment/report/{}", Recorded),
            R("POST", "api/v1/bizEquipment/pc/reportFixedInformationFrom", Recorded),
            R("POST", "api/v1/bizProgramActivityLog", Recorded),
            R("POST", "api/v1/equipment-inventory/pc/report", Recorded),
            R("POST", "api/v1/bizEquipmentOnOffLog", Recorded),
            R("POST", "api/v1/diskInformation", Recorded),                                            // 007 freeze state {equipmentId, diskDrive "1,3", onOff}
            // LockScreen's unlock report {commandType "23", equipmentId, orgId}.
            R("POST", "api/v1/bizEquipmentControlLog", Recorded),
            // SoftwareApiClient: install tasks [{id, programFileId, programId, programName}]; finish {equipmentId, programIds} drops them.
            R("GET", "api/v1/bizProgramInstallRecord/pc/{}", (s, r) => List(s.SoftwareTasks, r.Key)),
            R("POST", "api/v1/bizProgramInstallRecord/pc/finish", Finish),
            // FileUpDown, FileDownloadManager, SoftwareDownloader: the file, with ranges. Uploads (multipart "file") answer data = file id.
            R("GET", "api/v1/bizFile/down/{}", Download),
            R("POST", "api/v1/bizFile/upload", Upload),
            R("POST", "api/v1/bizFile/upload/watermark", Upload),
            // QuaveTro.Shell: CalendarDay {teacherUserId, startDate, endDate} → {"yyyy-MM-dd": [{startTime, endTime, subject, teacherName, remark}]};
            // Homework (today, by teacher id) → [{title, subject, teacherName, startDateTime, endDateTime, remark}].
            R("POST", "api/v1/teacher-schedule/pc/list", Schedule),
            R("POST", "api/v1/homework/pc/today/{}", (s, r) => Ok(s.Homework.TryGetValue(r.Key, out var days)
                && days.TryGetValue(DateTime.Today.ToString("yyyy-MM-dd"), out var list) ? list : new JArray())),
            // LiveAppointmentWin: this device's booked live lessons [{title, startTime, endTime, liveUrl}].
            R("GET", "api/v1/live-appointment/pc/list/{}", (s, r) => List(s.LiveAppointments, r.Key)),
        };

        public static Reply Dispatch(Store s, Request r)
        {
            var segs = r.Path.Split('/');
            foreach (var route in Table)
            {
                var ps = route.Pattern.Split('/');
                if (route.Method != r.Method || ps.Length != segs.Length) continue;
                string key = null;
                int i = 0;
                for (; i < ps.Length; i++)
                    if (ps[i] == "{}") key = Uri.UnescapeDataString(segs[i]);
                    else if (!string.Equals(ps[i], segs[i], StringComparison.OrdinalIgnoreCase)) break;
                if (i < ps.Length) continue;
                r.Key = r.Record.Key = key;
                r.Record.Route = route.Pattern;
                if (s.Errors.TryGetValue(route.Pattern, out var msg)) return Fail(msg);
                try { return route.Handle(s, r); }
                catch (Exception ex) { return new Reply { Status = 500, Body = Envelope("B0001", "系统执行出错: " + ex.Message, null) }; }
            }
            return new Reply { Status = 404, Body = Envelope("A0404", "no such endpoint: " + r.Method + " " + r.Path, null) };
        }

        static byte[] Envelope(string code, string msg, object data) => Encoding.UTF8.GetBytes(new JObject
        {
            ["code"] = code,
            ["msg"] = msg,
            ["data"] = data == null ? JValue.CreateNull() : data as JToken ?? JToken.FromObject(data, Store.Json),
        }.ToString(Formatting.None));

        static Reply Ok(object data) => new Reply { Body = Envelope("00000", "成功", data) };
        static Reply Fail(string msg) => new Reply { Body = Envelope("B0001", msg, null) };
        static Reply Recorded(Store s, Request r) => Ok(null);
        static Reply List(Dictionary<string, JToken> table, string key) => Ok(table.TryGetValue(key, out var v) ? v : new JArray());
        static Reply Value(Dictionary<string, JToken> table, string key, JToken unset) => Ok(table.TryGetValue(key, out var v) ? v : unset);

        static Reply Apply(Store s, Request r)
        {
            string mac = r.Json?["mac1"]?.ToString();
            if (!s.Orgs.TryGetValue(r.Key, out var org)) return Fail("机构代码不正确");
            if (string.IsNullOrEmpty(mac)) return Fail("用户请求参数错误");
            if (s.Devices.ContainsKey(mac)) return Fail("mac1地址已被其他设备添加");
            return Ok(s.Devices[mac] = new Device
            {
                Id = s.NewId(), Mac1 = mac, OrgCode = r.Key, OrgId = org.Id, OrgIdArr = org.IdArr ?? org.Id,
                EquipmentName = r.Json?["equipmentName"]?.ToString(), Status = 3,
            });
        }

        // Renames by {id, equipmentName}; DataReportService posts its dynamic report {equipmentId, …} here too.
        static Reply Information(Store s, Request r)
        {
            string id = r.Json?["id"]?.ToString();
            if (id == null) return Ok(null);
            var d = s.Devices.Values.FirstOrDefault(x => x.Id == id);
            if (d == null) return Fail("设备不存在");
            d.EquipmentName = r.Json["equipmentName"]?.ToString();
            return Ok(null);
        }

        static Reply School(Store s, Request r)
        {
            var org = s.Orgs.Values.FirstOrDefault(o => o.Id == r.Key);
            return Ok(org?.AbbrName == null ? null : new JObject { ["abbrName"] = org.AbbrName });
        }

        static Reply Finish(Store s, Request r)
        {
            var ids = r.Json?["programIds"]?.Select(t => t.ToString()).ToList() ?? new List<string>();
            string e = r.Json?["equipmentId"]?.ToString();
            if (e != null && s.SoftwareTasks.TryGetValue(e, out var tasks) && tasks is JArray a)
                s.SoftwareTasks[e] = new JArray(a.Where(t => !ids.Contains(t["programId"]?.ToString())));
            return Ok(null);
        }

        static Reply Schedule(Store s, Request r)
        {
            string teacher = r.Json?["teacherUserId"]?.ToString(), from = r.Json?["startDate"]?.ToString(), to = r.Json?["endDate"]?.ToString();
            if (string.IsNullOrEmpty(teacher)) return Fail("用户请求参数错误");
            var days = new JObject();
            if (s.Schedules.TryGetValue(teacher, out var all))
                foreach (var kv in all.OrderBy(k => k.Key, StringComparer.Ordinal))
                    if ((from == null || string.CompareOrdinal(kv.Key, from) >= 0) && (to == null || string.CompareOrdinal(kv.Key, to) <= 0))
                        days[kv.Key] = kv.Value;
            return Ok(days);
        }

        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        // 200 with the whole file, or 206 with Content-Range for "Range: bytes=a-[b]"; 416 past the end.
        static Reply Download(Store s, Request r)
        {
            if (!s.Files.TryGetValue(r.Key, out var f)) return new Reply { Status = 404, Body = Envelope("B0001", "文件不存在", null) };
            byte[] data = f.Data ?? System.IO.File.ReadAllBytes(f.Path);
            string name = f.Name ?? System.IO.Path.GetFileName(f.Path ?? r.Key);
            // filename* for readers that decode RFC 5987, then filename= as raw UTF-8 bytes (read back through ISO-8859-1).
            var reply = new Reply
            {
                ContentType = "application/octet-stream",
                Headers = { "Accept-Ranges: bytes", "Content-Disposition: attachment;filename*=UTF-8''" + Uri.EscapeDataString(name)
                    + ";filename=\"" + Latin1.GetString(Encoding.UTF8.GetBytes(name)) + "\"" },
            };
            var m = Regex.Match(r.Header("Range") ?? "", @"bytes=(\d+)-(\d*)");
            if (!m.Success) { reply.Body = data; return reply; }
            long start = long.Parse(m.Groups[1].Value), end = m.Groups[2].Length > 0 ? Math.Min(long.Parse(m.Groups[2].Value), data.Length - 1) : data.Length - 1;
            if (start >= data.Length || end < start)
            {
                reply.Status = 416;
                reply.Headers.Add("Content-Range: bytes */" + data.Length);
                return reply;
            }
            reply.Status = 206;
            reply.Headers.Add($"Content-Range: bytes {start}-{end}/{data.Length}");
            reply.Body = new byte[end - start + 1];
            Array.Copy(data, start, reply.Body, 0, reply.Body.Length);
            reply.CutAfter = f.BreakAfter;
            f.BreakAfter = 0;
            return reply;
        }

        // multipart/form-data: the part with a filename is stored as a new file; the other parts are recorded as fields.
        static Reply Upload(Store s, Request r)
        {
            var boundary = Regex.Match(r.Header("Content-Type") ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            if (boundary == "") return Fail("用户请求参数错误");
            string fileName = null;
            byte[] file = null;
            r.Record.Fields = new Dictionary<string, string>();
            foreach (var part in Latin1.GetString(r.Body).Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                string head = part.Substring(0, split), content = part.Substring(split + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                var fn = Regex.Match(head, "\\bfilename=\"?([^\";\r\n]*)");
                if (fn.Success) { fileName = Encoding.UTF8.GetString(Latin1.GetBytes(fn.Groups[1].Value)); file = Latin1.GetBytes(content); }
                else r.Record.Fields[Regex.Match(head, "\\bname=\"?([^\";\r\n]*)").Groups[1].Value] = Encoding.UTF8.GetString(Latin1.GetBytes(content));
            }
            if (file == null) return Fail("用户请求参数错误");
            return Ok(r.Record.FileId = s.AddFile(fileName, file));
        }
    }
}
