using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Services;
using Xunit;

namespace QuaveTro.Tests.Infrastructure
{
    public class DatabaseMigratorTests
    {
        [Fact]
        public void MissingMainDatabase_IsMadeFromTheTemplate()
        {
            if (File.Exists(Constant.MainDbFilePath)) File.Delete(Constant.MainDbFilePath);

            DatabaseMigrator.EnsureDatabaseUpToDate();

            Assert.Contains("DownCommands", Schema(Constant.MainDbConnectionString));
            Assert.Equal(Schema(Constant.TemplateDbConnectionString), Schema(Constant.MainDbConnectionString));
        }

        [Fact]
        public void OldMainDatabase_GetsMissingTablesAndColumns_AndKeepsItsRows()
        {
            if (File.Exists(Constant.MainDbFilePath)) File.Delete(Constant.MainDbFilePath);
            Directory.CreateDirectory(Constant.PcjkDataDir);
            using (var conn = new SQLiteConnection(Constant.MainDbConnectionString))
            using (var cmd = new SQLiteCommand("CREATE TABLE DownCommands (id INTEGER PRIMARY KEY AUTOINCREMENT, code TEXT, msg TEXT);" +
                                               "INSERT INTO DownCommands (code, msg) VALUES ('503', 'old');", conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }

            DatabaseMigrator.EnsureDatabaseUpToDate();

            // Same tables and columns as the template, defaults included: the polls select rows by
            // defaults such as DownCommands.isFinish = 'NO' that producers leave out.
            Assert.Equal(Schema(Constant.TemplateDbConnectionString), Schema(Constant.MainDbConnectionString));
            Assert.Equal("old", EngineDb.Scalar("SELECT msg FROM DownCommands WHERE code = '503'"));
        }

        /// <summary>Every table with its columns (name, type, not-null, default), in a stable order.</summary>
        private static List<string> Schema(string connectionString)
        {
            var tables = new List<string>();
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name != 'sqlite_sequence' ORDER BY name", conn))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) tables.Add(reader.GetString(0));
                var schema = new List<string>();
                foreach (string table in tables)
                {
                    schema.Add(table);
                    using (var cmd = new SQLiteCommand($"PRAGMA table_info(\"{table}\")", conn))
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            schema.Add($"{table}.{reader["name"]} {reader["type"]} {reader["notnull"]} {reader["dflt_value"]}");
                }
                return schema;
            }
        }
    }
}
