/*
 * Builds SQLite connection strings from a path, an optional password and a create flag.
 */
namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string Create(string path, string password, bool createIfMissing);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string Create(string path, string password, bool createIfMissing)
        {
            // For example, path a.db with no password and createIfMissing false gives "Data
            // Source=a.db;Version=3;FailIfMissing=True;".
            var connectionString = "Data Source=" + path + ";Version=3;";
            // A null or empty password adds no Password entry.
            if (!string.IsNullOrEmpty(password))
                connectionString += "Password=" + password + ";";
            if (!createIfMissing)
                connectionString += "FailIfMissing=True;";
            return connectionString;
        }
    }
}
