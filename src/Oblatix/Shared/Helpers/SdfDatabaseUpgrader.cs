using System.Data.SqlServerCe;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class SdfDatabaseUpgrader
    {
        /// <summary>
        /// Files under the SQL CE stand-in are already of the current format, so the upgrade only
        /// opens the database, which fails when the file is not a database.
        /// </summary>
        public static Task UpgradeAsync(string databasePath, string password)
        {
            using (var connection = new SqlCeConnection($"Data Source={databasePath}; Password='{password?.Replace("'", "''")}'"))
                connection.Open();

            return Task.CompletedTask;
        }
    }
}
