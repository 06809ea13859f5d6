using System.Data.SqlServerCe;

namespace CyveTor.Client.Win.Migrator.Sqlce
{
    public static class GetSqlCeCommands
    {
        /// <summary>
        /// Reads each tag source instance: its id, then its JSON document.
        /// </summary>
        public static SqlCeCommand CreateSourceTagSourceInstanceDocumentCommand(SqlCeConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = "SELECT Id, Document FROM TagSourceInstanceDocumentModel";
            return command;
        }
    }
}
