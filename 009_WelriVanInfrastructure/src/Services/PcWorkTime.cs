/*
 * Tracks how long the PC has been used today by polling the Windows last-input time and treating
 * long idle stretches as non-work. Each StartJob call reads today's PcWorkTime row, inserting one
 * if none exists. It then measures idle time and folds it into the idle-stretch list and tier
 * counter. From the span since GlobalStatics.DataTimestampStart it derives worked minutes and idle
 * hours, adds the baseline captured on the first database read, and hands the result to
 * SqlJobs.IFInSertUpdataNetData as '#'-joined SQL. All state is static and carries over between
 * calls, and setting newdate makes the next call reset it instead of measuring.
 */
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Services.SQLite;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.InteropServices;

namespace WelriVan.Infrastructure.Services
{
    public class PcWorkTime
    {


        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Layout filled by GetLastInputInfo; dwTime receives the tick count at the moment of the
        /// last keyboard or mouse input.
        /// </summary>
        internal struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        /// <summary>
        /// Gates the database read/insert block at the start of StartJob; the new-date reset sets
        /// it back to false.
        /// </summary>
        static bool onetime = false;
        static long worktime = 0;
        public static bool isdebug = false;
        /// <summary>
        /// Length in ms of the idle stretch being tracked; each new reading is compared against it
        /// to tell whether the same stretch is still growing.
        /// </summary>
        static long lastnoworktime = 0;
        static long sqlworktimes = 0;
        /// <summary>
        /// Idle tier reached: 1, 2 or 3 once a stretch passes 1, 2 or 3 hours; it only rises until
        /// a new-date reset.
        /// </summary>
        static int noworktime = 0;
        static int sqlnoworktime = 0;
        /// <summary>
        /// One entry per idle stretch in ms; the last entry is the one still being updated, and
        /// entries above 10000 are subtracted from elapsed time.
        /// </summary>
        static List<long> listnoworktimes = new List<long>();
        /// <summary>
        /// Set outside this class; when true, the next StartJob call clears the tracking state
        /// instead of measuring.
        /// </summary>
        public static bool newdate = false;

        public static bool firstGetMemory = false;
        /// <summary>
        /// Values from today's row captured on the first read, added to this session's figures in
        /// the update so that earlier totals for the day are kept.
        /// </summary>
        public static double Memorysqlworktimes = 0;
        public static double Memorysqlnoworktime = 0;
        public static void StartJob()
        {

            try
            {
                // Both statements are built from the static values before the read below changes
                // them, so the insert, here and in the later batch, carries the values left by the
                // previous call.
                var querySql = "SELECT WorkTimes,NoWorkTimes FROM PcWorkTime WHERE Date = '" + GlobalStatics.todayDate + "'";
                var insertSql = string.Format("INSERT INTO PcWorkTime (WorkTimes, NoWorkTimes,Date) VALUES ({0}, {1},'{2}')",
                sqlworktimes, sqlnoworktime, GlobalStatics.todayDate);


                if (!onetime)
                {
                    try
                    {
                        var sqliteConnection = new SQLiteConnection(SQLiteHelper.connStr);
                        sqliteConnection.Open();

                        using (var command = new SQLiteCommand(querySql, sqliteConnection))
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // 读取数据
                                while (reader.Read())
                                {
                                    // Only the first row read fills the baseline; later reads
                                    // refresh only the sqlworktimes and sqlnoworktime fields.
                                    if (!firstGetMemory)
                                    {
                                        Memorysqlworktimes = reader.GetInt32(0);
                                        Memorysqlnoworktime = reader.GetDouble(1);
                                        firstGetMemory = true;
                                    }
                                    sqlworktimes = reader.GetInt32(0);
                                    sqlnoworktime = (int)reader.GetDouble(1);
                                }
                            }
                            else
                            {
                                // 插入数据
                                var insertCommand = new SQLiteCommand(insertSql, sqliteConnection);
                                // No row for today yet, so one is created for the later update
                                // statement to match.
                                insertCommand.ExecuteNonQuery();
                            }
                        }
                        sqliteConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        LogerHelper.Error("PcWorkTime+IFInSertSql" + ex);
                    }
                }

                LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
                // cbSize must be set to the struct size before the call, as the API requires.
                lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
                if (!GetLastInputInfo(ref lastInputInfo))
                {
                    Console.WriteLine("Error getting last input info 错误");
                    throw new Exception("Error getting last input info");
                }
                // Both values are 32-bit millisecond tick counts, so unsigned subtraction still
                // gives the right gap when TickCount wraps, e.g. 5,000 - 4,294,962,296 wraps to
                // 10,000.
                uint idleTime = ((uint)Environment.TickCount - lastInputInfo.dwTime);
                bool ispost = true;
                Console.WriteLine("获取PCnowork电脑未使用时长：" + idleTime);
                // Idle for more than four hours (14,400,000 ms): a postLongTimeNoCloseWin message
                // with empty data is queued on every call while this holds.
                if (idleTime > 4 * 60 * 60 * 1000)
                {
                    GlobalQueue3.Enqueue(new MyQueueLink3
                    {
                        data = "",
                        webnumber = "postLongTimeNoCloseWin"
                    });
                }


                if (!newdate)
                {
                    // Idle gaps of one minute or less are ignored and leave the tracked stretch
                    // untouched.
                    if (idleTime > 60000)
                    {
                        // A larger reading means the same idle stretch is still running, so its
                        // slot is overwritten rather than a new one appended.
                        if (lastnoworktime < idleTime)
                        {
                            lastnoworktime = idleTime;
                            if (lastnoworktime > (1 * 60 * 60 * 1000) && noworktime == 0)
                            {
                                noworktime = 1;
                            }
                            if (lastnoworktime > (2 * 60 * 60 * 1000) && noworktime < 2)
                            {
                                noworktime = 2;
                            }
                            if (lastnoworktime > (3 * 60 * 60 * 1000) && noworktime < 3)
                            {
                                noworktime = 3;
                            }
                            if (listnoworktimes.Count == 0)
                            {
                                listnoworktimes.Add(lastnoworktime);
                            }
                            else
                            {
                                listnoworktimes[listnoworktimes.Count - 1] = lastnoworktime;
                            }
                        }
                        else
                        {
                            // A smaller reading means input happened and a new stretch began: the
                            // old stretch stays in its slot and a 0 slot opens for later readings.
                            // The list is non-empty here because lastnoworktime only exceeds 60000
                            // after the branch above has added a slot. Readings 90000, 150000,
                            // 70000, 130000 give [90000], [150000], [150000, 0], [150000, 130000].
                            listnoworktimes[listnoworktimes.Count - 1] = lastnoworktime;
                            listnoworktimes.Add(0);
                            lastnoworktime = idleTime;
                        }
                        // Carries the highest tier into sqlnoworktime, which the next call's
                        // insert statement uses.
                        if (sqlnoworktime < noworktime)
                        {
                            sqlnoworktime = noworktime;
                        }
                    }
                    // Elapsed span since DataTimestampStart; the divisions by 60000 and 3600000
                    // below treat it as milliseconds.
                    worktime = (GlobalStatics.DataTimestamp - GlobalStatics.DataTimestampStart);
                    long w = worktime;
                    Console.WriteLine("当前时间" + GlobalStatics.DataTimestamp + " 减去软件开机时间：" + GlobalStatics.DataTimestampStart + " worktime总工作时间= " + worktime);
                    // Every recorded stretch over 10 seconds is subtracted; w keeps the gross span
                    // so the idle total can be recovered.
                    foreach (long ll in listnoworktimes)
                    {
                        if (ll > 10000)
                        {
                            worktime = worktime - ll;
                        }
                    }

                    if (worktime > 0)
                    {
                        // Integer minutes, e.g. 125,000 ms gives 2.
                        sqlworktimes = worktime / 60000;
                        // This local hides the static field of the same name and holds idle hours,
                        // e.g. 5,400,000 ms of subtracted idle gives 1.5.
                        double sqlnoworktime = 0;
                        sqlnoworktime = (w - worktime) / 3600000.0;


                        var insertSql2 = string.Format("SELECT COUNT(*) FROM PcWorkTime WHERE Date = '" + GlobalStatics.todayDate + "'");
                        // The baseline from the database is added to this session's figures so the
                        // stored totals cover the whole day.
                        var datas = string.Format("update PcWorkTime set WorkTimes = {0},NoWorkTimes={1} where Date ='{2}';",
                            (sqlworktimes + Memorysqlworktimes),
           (sqlnoworktime + Memorysqlnoworktime),
           GlobalStatics.todayDate);
                        // Count query, insert and update are joined with '#' into one string for
                        // SqlJobs.IFInSertUpdataNetData.
                        var sendsql = insertSql2 + "#" + insertSql + "#" + datas;
                        SqlJobs.IFInSertUpdataNetData(sendsql);
                    }
                }
                else
                {
                    // New date: the session's stretch list, tier and totals go back to zero, and
                    // onetime is cleared so the read/insert block runs again.
                    noworktime = 0;
                    worktime = 0;
                    lastnoworktime = 0;
                    newdate = false;
                    onetime = false;
                    listnoworktimes.Clear();
                }
            }
            catch(Exception ex)
            {
                // Also catches the exception thrown when GetLastInputInfo fails, so a failed call
                // only logs.
                LogerHelper.Error("PcWorkTime" + ex);
            }
        }
    }
}
