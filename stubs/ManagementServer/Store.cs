// Stand-in for the management server, written from this program's calls (the real one commands
// other machines and is not rebuilt). This file: the store that its answers come from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ManagementServer
{
    /// <summary>
    /// What the server knows. Tests fill it in process (<see cref="Server.Store"/>); a run keeps it in
    /// the JSON file given by --store: the file is this class in camelCase, read at start and again
    /// whenever it changes on disk, and written back after every request. Shape:
    /// <code>
    /// { "orgs":    { "123456789": { "id": "1900000000000000001", "idArr": "1900000000000000001", "abbrName": "实验小学" } },
    ///   "devices": { "00-11-22-33-44-55": { "id": "1900000000000000002", "mac1": "00-11-22-33-44-55", "orgCode": "123456789",
    ///                "orgId": "…", "orgIdArr": "…", "equipmentName": "301", "status": 3 } },   // 3 pending, 1 (or 0) approved
    ///   "plans":   { "&lt;equipmentId&gt;": [ {"id":"1","planStatus":"1","commandType":"1","enforce":"0","loopType":"0","loopCron":"",
    ///                "taskTime":"2026-01-01 08:00:00","orgId":"…","msgContent":"","msgPlayModel":"","msgPlayTimes":"","fileIds":"","createUserId":1} ] },
    ///   "screensavers", "cards", "iceDisks", "softwareTasks", "liveAppointments": { "&lt;equipmentId&gt;": … },
    ///   "websites", "sysConfigs", "thresholds", "blockedPrograms": { "&lt;orgId&gt;": … },
    ///   "schedules", "homework": { "&lt;teacherUserId&gt;": { "2026-03-02": [ … ] } },
    ///   "files":   { "&lt;fileId&gt;": { "name": "a.mp4", "path": "/data/a.mp4" } },          // or "data": "&lt;base64&gt;"
    ///   "errors":  { "api/v1/bizEquipment/init/{}": "操作过于频繁" },                         // that route answers B0001 + msg
    ///   "received": [ … every request, as the server recorded it … ] }
    /// </code>
    /// Values in the keyed tables are sent as the reply's data unchanged (see Routes.cs for each shape).
    /// </summary>
    public class Store
    {
        /// <summary>Organisations by their 9-digit code (what ActivationManager applies with).</summary>
        public Dictionary<string, Org> Orgs = new Dictionary<string, Org>();
        /// <summary>Applied devices by MAC (mac1).</summary>
        public Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        /// <summary>Next id the server hands out; 19 digits, as the client wants of orgIdArr.</summary>
        public long NextId = 1900000000000000001;

        // Keyed by equipment id.
        public Dictionary<string, JToken> Plans = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> Screensavers = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> Cards = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> IceDisks = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> SoftwareTasks = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> LiveAppointments = new Dictionary<string, JToken>();
        // Keyed by org id.
        public Dictionary<string, JToken> Websites = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> SysConfigs = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> Thresholds = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> BlockedPrograms = new Dictionary<string, JToken>();
        // Keyed by teacher user id, then by date (yyyy-MM-dd).
        public Dictionary<string, Dictionary<string, JToken>> Schedules = new Dictionary<string, Dictionary<string, JToken>>();
        public Dictionary<string, Dictionary<string, JToken>> Homework = new Dictionary<string, Dictionary<string, JToken>>();

        /// <summary>Files to download by id; uploads land here too.</summary>
        public Dictionary<string, StoredFile> Files = new Dictionary<string, StoredFile>();
        /// <summary>Route pattern (as in Routes.cs) → message: that route answers {code:"B0001", msg}.</summary>
        public Dictionary<string, string> Errors = new Dictionary<string, string>();
        /// <summary>Every request, oldest first (the last 2000).</summary>
        public List<Received> Received = new List<Received>();

        public string NewId() => (NextId++).ToString();

        /// <summary>Adds an organisation that devices can apply to; its ids are handed out here.</summary>
        public Org AddOrg(string code, string abbrName = null)
        {
            string id = NewId();
            return Orgs[code] = new Org { Id = id, IdArr = id, AbbrName = abbrName };
        }

        /// <summary>Approves the device applied with this MAC (status 1, or 0); null when none applied.</summary>
        public Device Approve(string mac, int status = 1)
        {
            if (!Devices.TryGetValue(mac, out var d)) return null;
            d.Status = status;
            return d;
        }

        /// <summary>Registers a file to download (bytes or a path) and returns its id.</summary>
        public string AddFile(string name, byte[] data = null, string path = null, string id = null)
        {
            id = id ?? NewId();
            Files[id] = new StoredFile { Name = name, Data = data, Path = path };
            return id;
        }

        /// <summary>The requests recorded for a route pattern, e.g. "api/v1/bizProgramActivityLog".</summary>
        public List<Received> ReceivedAt(string route) => Received.Where(r => r.Route == route).ToList();

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
        };
        internal static readonly JsonSerializer Json = JsonSerializer.Create(Settings);

        public static Store Load(string file) =>
            File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file), Settings) ?? new Store() : new Store();

        public void Save(string file) => File.WriteAllText(file, JsonConvert.SerializeObject(this, Settings));
    }

    public class Org
    {
        public string Id, IdArr, AbbrName;
    }

    public class Device
    {
        public string Id, Mac1, OrgCode, OrgId, OrgIdArr, EquipmentName;
        public int Status;
    }

    public class StoredFile
    {
        public string Name, Path;
        public byte[] Data;
        /// <summary>When set, the next download of this file stops after so many body bytes and drops
        /// the connection (an interrupted transfer, to be resumed by range).</summary>
        public long BreakAfter;
    }

    public class Received
    {
        public DateTime Time;
        public string Method, Route, Path, Key, Range;
        /// <summary>The JSON body (or its text when it is not JSON).</summary>
        public JToken Body;
        /// <summary>Form fields of a multipart upload, and the id given to its file.</summary>
        public Dictionary<string, string> Fields;
        public string FileId;
    }
}
