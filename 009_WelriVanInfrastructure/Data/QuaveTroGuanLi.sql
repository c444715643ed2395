-- Schema of the shared SQLite database C:\MG\PCJK\Data\QuaveTroGuanLi.db
-- (013 SecurityManger opens the same file name under C:\FENTEDOR\PCJK\Data).
--
-- Every table and column that a part reads or writes, with the types its code implies.
-- DatabaseMigrator (009 Services/DataBaseMigrator.cs) copies the template database made from
-- this file when the main database is missing, and otherwise adds missing tables and columns.
-- Columns added by the migrator to an existing table keep their type and the DEFAULT written
-- here (a NOT NULL column without one gets DEFAULT '').
--
-- Make the template (run from the repository root; sqlite3 is Debian's sqlite3 CLI):
--   rm -f 009_WelriVanInfrastructure/Data/QuaveTroGuanLi_template.db && sqlite3 009_WelriVanInfrastructure/Data/QuaveTroGuanLi_template.db < 009_WelriVanInfrastructure/Data/QuaveTroGuanLi.sql
--
-- Conventions of the code: flags are TEXT 'YES'/'NO' unless noted; dates are TEXT 'yyyy-MM-dd';
-- times are TEXT 'yyyy-MM-dd HH:mm:ss'. Comments stay outside the parentheses so that the CREATE
-- text the migrator copies from sqlite_master stays plain.


-- ===== Activation and identity =====

-- Single row id = 1. Written by 009 ActivationManager (INSERT OR REPLACE, UPDATE equipmentName);
-- read by 009 ActivationManager, 004 IsLive and 010 (PwdSuoPing, ReportLogService). Same definition as
-- DatabaseMigrator.EnsureDeviceActivationTable. status: 0/1 approved, 3 pending; isLive: 1 = live.
CREATE TABLE IF NOT EXISTS DeviceActivation (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE DEFAULT (1),
    equipmentName TEXT DEFAULT '',
    orgCode TEXT DEFAULT '',
    equipmentId TEXT DEFAULT '',
    orgId TEXT DEFAULT '',
    orgIdArr TEXT DEFAULT '',
    mac1 TEXT DEFAULT '',
    mac2 TEXT DEFAULT '',
    mac3 TEXT DEFAULT '',
    status INTEGER DEFAULT 0,
    isLive INTEGER DEFAULT 0,
    updateTime TEXT DEFAULT ''
);

-- Single row, only UPDATEd (004 SQLUIJobs.UpdateSystemPassword); no part inserts it, so the
-- template holds the row. Read by 004 (icePassword, managerExitPassword), 010 and 012
-- (lockScreenPassword); a blank or missing value means the code default "888888".
CREATE TABLE IF NOT EXISTS SystemPassword (
    managerExitPassword TEXT,
    lockScreenPassword TEXT,
    icePassword TEXT,
    updateTime TEXT
);
INSERT INTO SystemPassword (updateTime) VALUES ('');

-- Read by 004 SQLUIJobs.GetTeacherUserIdFromDb (parsed as long); emptied by 010. Nothing inserts it.
CREATE TABLE IF NOT EXISTS TeacherTempInfo (
    userId INTEGER
);

-- Written by 009 GetFromServer (equipmentId is inserted unquoted); read by 004 SQLUIJobs and
-- 013 SQLiteHelper (schoolName; "xx学校" is a placeholder). isBind: the server's bool as text.
CREATE TABLE IF NOT EXISTS PCUptimeCard (
    equipmentId INTEGER,
    isBind TEXT,
    schoolName TEXT
);


-- ===== Commands and plans =====

-- Written by 009 GetFromServer (inserts without isFinish, some without serverorui) and
-- 009 ComputerWorks (UPDATE); read by 009 SqlJobs (serverorui 'SERVER') and 004 SQLUIJobs ('UI').
CREATE TABLE IF NOT EXISTS DownCommands (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    code TEXT,
    msg TEXT,
    sendId TEXT,
    receiveId TEXT,
    serverorui TEXT DEFAULT 'SERVER',
    isFinish TEXT DEFAULT 'NO'
);

-- Cleared and refilled by 009 GetFromServer (ClearTable + INSERT, table name spelled
-- equipmentCommandPlanList there); read by 009 SqlJobs with GetString on every column but createUserId.
CREATE TABLE IF NOT EXISTS EquipmentCommandPlanList (
    id TEXT,
    planStatus TEXT,
    commandType TEXT,
    enforce TEXT,
    loopType TEXT,
    loopCron TEXT,
    taskTime TEXT,
    orgId TEXT,
    msgContent TEXT,
    msgPlayModel TEXT,
    msgPlayTimes TEXT,
    fileIds TEXT,
    serverorui TEXT,
    createUserId INTEGER
);

-- Read and updated by 009 SqlJobs (isReady/serverOrUi: 'NO'/'SERVER' -> 'YES'/'UI') and
-- 004 SQLUIJobs / StartupSingleFetchEquipPlanService (isFinish 'NO' -> 'YES'). No part inserts rows.
CREATE TABLE IF NOT EXISTS StartupEquipCommandPlanList (
    idPrimary INTEGER PRIMARY KEY AUTOINCREMENT,
    planId TEXT,
    planName TEXT,
    planStatus TEXT,
    commandType INTEGER,
    loopCron TEXT,
    taskTime TEXT,
    msgContent TEXT,
    needDownFileIds TEXT,
    isReady TEXT DEFAULT 'NO',
    serverOrUi TEXT DEFAULT 'SERVER',
    isFinish TEXT DEFAULT 'NO'
);

-- Written by 009 GetFromServer.OnSetMode (count#insert#update keyed by modeName and orgId).
CREATE TABLE IF NOT EXISTS SysConfigAdvanced (
    sysConfigId TEXT,
    modeName TEXT,
    isAdvanced INTEGER,
    loopType INTEGER,
    loopCron TEXT,
    taskTime TEXT,
    orgId TEXT,
    refreshTime TEXT
);


-- ===== Files =====

-- Rows are inserted with downid only (009 SqlJobs), then read with GetString, so the other
-- columns need non-NULL defaults. Updated by 009 FileUpDown; read by 004 SQLUIJobs.Getmp3.
CREATE TABLE IF NOT EXISTS Filedownload (
    downid TEXT,
    filename TEXT DEFAULT '',
    isexist TEXT DEFAULT 'NO',
    isDownFinsh TEXT DEFAULT 'NO'
);

-- 009 FileDownloadManager. category: FileCategory as int; totalBytes in bytes.
CREATE TABLE IF NOT EXISTS FileDownloadRecord (
    fileId TEXT,
    fileName TEXT,
    originFileName TEXT,
    category INTEGER,
    totalBytes INTEGER,
    isFinish TEXT DEFAULT 'NO',
    createdAt TEXT,
    updatedAt TEXT
);


-- ===== Deep freeze, disk cleaning =====

-- Single row, only UPDATEd (004 SQLUIJobs.InsertIceDiskName), so the template holds the row;
-- read by 004 and 009 DiskMsgHelp.
-- IceDiskList: "C;D;" style list, ";" means empty. IsUpIceMsg: 0 = not yet reported.
CREATE TABLE IF NOT EXISTS IceMsg (
    IceDiskList TEXT,
    IsUpIceMsg INTEGER DEFAULT 0
);
INSERT INTO IceMsg (IceDiskList) VALUES (';');

-- Row Recycleid = 1, written by 004 SQLUIJobs. 009 SqlJobs reads SELECT * by position
-- (columns 1..9 = type1Size..type9Size), so the column order matters.
CREATE TABLE IF NOT EXISTS RecycleTypes (
    Recycleid INTEGER,
    type1Size REAL,
    type2Size REAL,
    type3Size REAL,
    type4Size REAL,
    type5Size REAL,
    type6Size REAL,
    type7Size REAL,
    type8Size REAL,
    type9Size REAL,
    type10Size REAL,
    type11Size REAL,
    type12Size REAL,
    isUp TEXT
);

-- Inserted by 004 SQLUIJobs.InsertRecycleLog without isSend/isUp; 009 SqlJobs.SendRecycleStatu
-- reads SELECT * WHERE isSend='NO' AND isUp='YES' by position (1 Type, 3 SendLogId, 4 sendUserId),
-- so the column order matters.
CREATE TABLE IF NOT EXISTS RecycleLog (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    Type TEXT,
    Descrip TEXT,
    SendLogId TEXT,
    sendUserId TEXT,
    isSend TEXT DEFAULT 'NO',
    isUp TEXT DEFAULT 'YES'
);


-- ===== Popup interception (008) =====

-- Read by SELECT * by position: 0 ID, 1 Title, 2 ClassName, 3 WidthHeight ("W*H" or "*"),
-- 4 exe name, 5 InterceptNum, 9 status text ("取消拦截" = rule active). addIntercept does not
-- set column 9, so user-added rules start active.
CREATE TABLE IF NOT EXISTS TChungInterceptor (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Title TEXT,
    ClassName TEXT,
    WidthHeight TEXT,
    App TEXT,
    InterceptNum INTEGER DEFAULT 0,
    IsUserAdd INTEGER,
    IconPath TEXT,
    AppName TEXT,
    Status TEXT DEFAULT '取消拦截'
);

-- One row per rule ID and day while isUp = 'NO'. TanchuangId must be the first column
-- (WriteLanJieLogs reads it back as the ExecuteScalar result of SELECT *).
CREATE TABLE IF NOT EXISTS TanChuangAddlogs (
    TanchuangId INTEGER PRIMARY KEY AUTOINCREMENT,
    ID INTEGER,
    Title TEXT,
    ClassName TEXT,
    ExeName TEXT,
    AppName TEXT,
    date TEXT,
    isUp TEXT DEFAULT 'NO',
    InterceptCount INTEGER DEFAULT 1
);


-- ===== Network =====

-- Cleared and refilled by 009 GetFromServer (explicit ids 1..n); read by 009 SqlJobs.
-- controlType: '0' = black list, '1' = white list.
CREATE TABLE IF NOT EXISTS NetUrllist (
    id INTEGER,
    websiteName TEXT,
    websiteUrl TEXT,
    controlType TEXT
);

-- Read by 009 SqlJobs.GetEdgeWebsiteVisitLog. date: numeric timestamp (read with GetInt64).
-- No part inserts rows.
CREATE TABLE IF NOT EXISTS WebsiteVisitLog (
    date INTEGER,
    visitUrl TEXT,
    times INTEGER,
    isUpdata TEXT DEFAULT 'NO'
);

-- Read and marked by 009 SqlJobs.GetNetSpeed / getSqlSpeedDataToday. No part inserts rows.
CREATE TABLE IF NOT EXISTS NetSpeedtest (
    timenow TEXT,
    UpSpeed INTEGER,
    DownSpeed INTEGER,
    isUpdate TEXT DEFAULT 'NO'
);

-- Adapter byte totals per Name and Date; 009 SqlJobs (IFInsertDataNetTotalSql, GetNetSpeed).
-- Uses ROWID, so it must stay a rowid table. IsReset: 0/1.
CREATE TABLE IF NOT EXISTS DataNetTotal2 (
    Name TEXT,
    Date TEXT,
    SendDataTotal INTEGER,
    ReceiveDataTotal INTEGER,
    IsReset INTEGER DEFAULT 0
);

-- UPDATEd by 009 SqlJobs.GetNetSpeed (totals in GB and speeds, 2 decimals). No part inserts rows.
CREATE TABLE IF NOT EXISTS CellularDataEquipment (
    dateStr TEXT,
    dataExtranetTotal REAL,
    dataInTotal REAL,
    dataOutTotal REAL,
    ascendingVelocity REAL,
    descendingSpeed REAL
);


-- ===== Usage and health reports (009) =====

-- One row per day: WorkTimes in minutes (GetInt32), NoWorkTimes in hours (GetDouble).
CREATE TABLE IF NOT EXISTS PcWorkTime (
    WorkTimes INTEGER,
    NoWorkTimes REAL,
    Date TEXT
);

-- Single row id = 1, 009 EquipmentHealthMonitorService.
CREATE TABLE IF NOT EXISTS BizEquipmentAbnormalState (
    id INTEGER PRIMARY KEY,
    isAbnormal TEXT DEFAULT 'NO',
    consecutiveOverheatCount INTEGER DEFAULT 0,
    consecutiveNormalCount INTEGER DEFAULT 0,
    updatedAt TEXT
);

-- One row per day, written by 009 EquipmentHealthMonitorService, reported and marked by
-- 009 DataReportService.
CREATE TABLE IF NOT EXISTS BizEquipmentHealthLog (
    dateStr TEXT,
    healthValue INTEGER DEFAULT 100,
    cpuOverheatCount INTEGER DEFAULT 0,
    diskOverloadCount INTEGER DEFAULT 0,
    memoryOverloadCount INTEGER DEFAULT 0,
    cpuUsageOverloadCount INTEGER DEFAULT 0,
    standbyOverloadCount INTEGER DEFAULT 0,
    isUp TEXT DEFAULT 'NO',
    updatedAt TEXT
);

-- Reported, marked and purged by 009 DataReportService. No part inserts rows.
-- data: Base64 text; eventTimestamp: sent on as text.
CREATE TABLE IF NOT EXISTS AiMonitorLog (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    category INTEGER,
    data TEXT,
    eventTimestamp INTEGER,
    detectionDate TEXT,
    isReported TEXT DEFAULT 'NO'
);

-- Reported and marked by 009 DataReportService. No part inserts rows.
-- usageDuration in seconds; isReported is an integer 0/1 here.
CREATE TABLE IF NOT EXISTS SoftwareUsage (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    mappedTitle TEXT,
    usageCount INTEGER,
    usageDuration INTEGER,
    type INTEGER,
    usageDate TEXT,
    isReported INTEGER DEFAULT 0,
    updatedAt TEXT
);

-- Power on/off log: written by 009 PowerLogRepository (PowerHeartbeatService), uploaded and marked
-- by DataReportService.ReportPowerLog. onOffType 1 = on, 0 = off; dateTimestamp in ms.
CREATE TABLE IF NOT EXISTS BizEquipmentOnOffLog (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    onOffType INTEGER,
    dateTimestamp INTEGER,
    createTime TEXT,
    isUp TEXT DEFAULT 'NO'
);

-- ===== Popup blocker rules (002) =====

-- One rule per ProcessPath (any case) and WindowTitle: written by 002 PolicyRepository (SetRule
-- updates or inserts, ClearRuleByTarget deletes), read by its pages and InterceptEngine, whose
-- intercepts bump the counters (DailyIntercepts counts LastInterceptDate's day) and add to the day log
-- TanChuangAddlogs with ID = this Id. Action: 0 none, 1 blacklist, 2 whitelist. ProcessPath is
-- 'Unknown' when the scanner could not read it (the rule then matches by ProcessName).
CREATE TABLE IF NOT EXISTS PopupBlockerRule (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Action INTEGER DEFAULT 0,
    ProcessName TEXT DEFAULT '',
    ProcessPath TEXT COLLATE NOCASE DEFAULT '',
    WmClass TEXT DEFAULT '',
    WindowTitle TEXT DEFAULT '',
    IsChildWindow INTEGER DEFAULT 0,
    DailyIntercepts INTEGER DEFAULT 0,
    TotalIntercepts INTEGER DEFAULT 0,
    LastInterceptDate TEXT DEFAULT '',
    CreatedAt TEXT DEFAULT '',
    UpdatedAt TEXT DEFAULT ''
);
