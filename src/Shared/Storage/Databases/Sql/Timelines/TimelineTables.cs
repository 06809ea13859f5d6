namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// Names of the two tables each change log owns. The key is part of a quoted identifier, so
    /// any double quote in it is doubled.
    /// </summary>
    public static class TimelineTables
    {
        public static string GetChangesTableName(string changeLogKey)
        {
            return Quote("ChangeLog_" + changeLogKey + "_Changes");
        }

        public static string GetContentTableName(string changeLogKey)
        {
            return Quote("ChangeLog_" + changeLogKey + "_Content");
        }

        /// <summary>
        /// Changes: one row per written chunk, ID being its last sequence. Content: the chunk bytes.
        /// </summary>
        public static string GetCreateTablesSql(string changeLogKey)
        {
            return "CREATE TABLE IF NOT EXISTS " + GetChangesTableName(changeLogKey) +
                " (ID INTEGER NOT NULL PRIMARY KEY, ContentIndex INTEGER NOT NULL);\n" +
                "CREATE TABLE IF NOT EXISTS " + GetContentTableName(changeLogKey) +
                " (ID INTEGER NOT NULL PRIMARY KEY, Content BLOB NOT NULL);";
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }

    public interface ISqlTimelineDatabaseProvider
    {
        DbTable GetContentTable(string changeLogKey);
    }

    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        public DbTable GetContentTable(string changeLogKey)
        {
            return new DbTable(TimelineTables.GetContentTableName(changeLogKey), "ID", "Content");
        }
    }
}
