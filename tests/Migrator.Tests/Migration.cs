using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Migrator.Tests
{
    /// <summary>
    /// A fresh data folder holding old.sdf made from the sample, optionally changed by extra SQL; runs
    /// the program's start on it and reads what it wrote.
    /// </summary>
    internal sealed class Migration : IDisposable
    {
        public Migration(params string[] sql)
        {
            DataDir = Path.Combine(Path.GetTempPath(), "migrator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            var script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-source.sql"));
            // The extra statements are joined with ";\n" and appended after the sample script, and
            // everything runs in one ExecuteNonQuery, so the statements can change the sample
            // rows; with none, only the script runs.
            Execute(SourcePath, script + string.Join(";\n", sql));
        }

        public string DataDir { get; }
        public string SourcePath => Path.Combine(DataDir, "old.sdf");
        public string CorePath => Path.Combine(DataDir, FileName("CoreDbFileName"));
        public string Output { get; private set; }

        public int Run(params string[] args) => Run(CancellationToken.None, args);

        public int Run(CancellationToken token, params string[] args)
        {
            // This static flag outlives a run, so it is reset here to keep one test's result from
            // carrying into the next.
            MigrationResult.Completed = false;
            var console = Console.Out;
            var output = new StringWriter();
            // The redirect is process-wide, so the finally block restores the old writer and fills
            // Output even when RunAsync throws.
            Console.SetOut(output);
            try
            {
                return Program.RunAsync(args, token).GetAwaiter().GetResult();
            }
            finally
            {
                Console.SetOut(console);
                Output = output.ToString();
            }
        }

        /// <summary>
        /// Runs "manual" on old.sdf in the data folder with the extra switches.
        /// </summary>
        public int RunManual(params string[] args)
            => Run(new[] { "manual", "--dataDir", DataDir, "--sourceDatabaseFile", "old.sdf" }.Concat(args).ToArray());

        /// <summary>
        /// This reads the core database the run should have written; Query opens it with
        /// FailIfMissing, so reading before a successful run throws instead of creating an empty
        /// file.
        /// </summary>
        public List<object[]> Query(string sql) => Query(CorePath, sql);

        /// <summary>
        /// The documents of one collection, in id order, each with its key as "$key".
        /// </summary>
        public List<JObject> Documents(string collection)
            => Query($"SELECT Key, Json FROM Documents WHERE Collection = '{collection}' ORDER BY Id")
                .Select(r => { var o = JObject.Parse((string)r[1]); o["$key"] = (string)r[0]; return o; }).ToList();

        /// <summary>
        /// A file name the migration gives (a constant of MigrateConfigurationStartupService).
        /// </summary>
        public static string FileName(string constant)
            => (string)typeof(MigrateConfigurationStartupService).GetField(constant, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static void Execute(string path, string sql)
        {
            // There is no FailIfMissing here, so a missing file is created; the constructor
            // depends on this to make old.sdf.
            using (var connection = new SqliteConnection($"Data Source={path};Version=3;"))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        public static List<object[]> Query(string path, string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new SqliteConnection($"Data Source={path};Version=3;FailIfMissing=True;"))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        // DBNull values become null, so tests can compare columns with plain
                        // nulls.
                        rows.Add(values.Select(v => v is DBNull ? null : v).ToArray());
                    }
            }

            return rows;
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the files open, so the pools are cleared first; a
            // delete that still fails with an IOException is ignored.
            SqliteConnection.ClearAllPools();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
