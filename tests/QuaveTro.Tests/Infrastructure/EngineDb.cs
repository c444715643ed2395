using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Services.SQLite;
using Xunit;

namespace QuaveTro.Tests.Infrastructure
{
    /// <summary>The engine's database and shared state, reset for each test.</summary>
    internal static class EngineDb
    {
        static EngineDb() => _ = StandInCommands.Dir; // no test reaches the machine's shutdown

        /// <summary>Waits (bounded) until the engine, a screen or the server has done what the test expects.</summary>
        public static void Until(Func<bool> done, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end;) Thread.Sleep(100);
            Assert.True(done());
        }

        public static void Reset()
        {
            if (File.Exists(Constant.MainDbFilePath)) File.Delete(Constant.MainDbFilePath);
            DatabaseMigrator.EnsureDatabaseUpToDate();
            while (GlobalQueue1.Dequeue() != null) { }
            while (GlobalQueue2.Dequeue() != null) { }
            while (GlobalQueue3.Dequeue() != null) { }
            while (GlobalQueue4.Dequeue() != null) { }
            GlobalStatics.DownCommandsQueueList.Clear();
            MyQueueLink4.myQueueLink4List.Clear();
            MyQueueLink4.myQueueLink4ListAll.Clear();
            if (Directory.Exists(ComputerWorks.folderPath)) Directory.Delete(ComputerWorks.folderPath, true);
            Directory.CreateDirectory(ComputerWorks.folderPath);
        }

        /// <summary>The engine's GlobalQueue2 consumer: every queued job runs through sqlwork.</summary>
        public static void RunSqlQueue()
        {
            for (MyQueueLink2 job; (job = GlobalQueue2.Dequeue()) != null;)
                Assert.True(SqlJobs.sqlwork(job.sql, job.sqljobnumber), job.sql);
        }

        /// <summary>A Filedownload row for a finished download whose file is on disk.</summary>
        public static void ReadyFile(string downid, string fileName)
        {
            Exec("INSERT INTO Filedownload (downid, filename, isexist, isDownFinsh) VALUES (@p0, @p1, 'NO', 'YES')", downid, fileName);
            File.WriteAllText(Path.Combine(ComputerWorks.folderPath, fileName), "data");
        }

        public static void Exec(string sql, params object[] values) => SQLiteHelper.ExecuteNonQuery(sql, Parameters(values));

        public static object Scalar(string sql, params object[] values) => SQLiteHelper.ExecuteScalar(sql, Parameters(values));

        private static SQLiteParameter[] Parameters(object[] values)
        {
            var parameters = new SQLiteParameter[values.Length];
            for (int i = 0; i < values.Length; i++) parameters[i] = new SQLiteParameter("@p" + i, values[i]);
            return parameters;
        }
    }
}
