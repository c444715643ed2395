using System.Data.SQLite;
using System.IO;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Tests.UiInfrastructure
{
    /// <summary>A fresh database from the template (relative file name here, like every C:\ path on Linux).</summary>
    internal static class UiDb
    {
        public static void Reset()
        {
            if (File.Exists(Constant.MainDbFilePath)) File.Delete(Constant.MainDbFilePath);
            DatabaseMigrator.EnsureDatabaseUpToDate();
        }

        public static void Exec(string sql, params object[] values)
        {
            using (var conn = new SQLiteConnection(Constant.MainDbConnectionString))
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql)
        {
            using (var conn = new SQLiteConnection(Constant.MainDbConnectionString))
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
