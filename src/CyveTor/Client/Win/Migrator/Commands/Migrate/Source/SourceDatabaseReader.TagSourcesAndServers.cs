/*
 * Lazily streams records out of the source SQL CE database for migration. Each of the four
 * iterators opens its own connection through CreateDatabaseConnection and maps each row, by column
 * index, into a source model. Two of them deserialize a JSON column and two copy columns directly.
 * Because these are iterator methods, nothing runs until enumeration starts, and the connection is
 * disposed only when enumeration finishes or the enumerator is disposed.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Sqlce;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        private System.Collections.Generic.IEnumerable<TagSource.SourceTagSourceInstanceDocument> ReadTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            using (var databaseConnection = CreateDatabaseConnection(cancellationToken))
            {
                // The query text comes from a shared command builder, so the row layout (column 0
                // Id, column 1 JSON) depends on that command and not on SQL written here.
                using (var command = GetSqlCeCommands.CreateSourceTagSourceInstanceDocumentCommand(databaseConnection))
                using (var tagSourceInstanceDocumentRows = command.ExecuteResultSet(ResultSetOptions.Scrollable))
                foreach (var tagSourceInstanceDocumentRow in tagSourceInstanceDocumentRows.AsEnumerable())
                {
                    var doc = JsonConvert.DeserializeObject<TagSource.SourceTagSourceInstanceDocument>((string)tagSourceInstanceDocumentRow[1], JsonSettingsProvider.GetSettings());
                    // The Id is set after deserialization, so the row's key overrides any Id that
                    // the JSON carried.
                    doc.Id = (int)tagSourceInstanceDocumentRow[0];
                    yield return doc;
                }
            }
        }

        private System.Collections.Generic.IEnumerable<TagSource.SourceTagSourceInstanceCacheDocument> ReadTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (ScopeFactory.Create(nameof(ReadTagSourceInstanceCacheDocuments), null))
            {
                // This check runs only at the first MoveNext, because the iterator body is
                // deferred; it is not rechecked between rows.
                cancellationToken.ThrowIfCancellationRequested();
                using (var databaseConnection = CreateDatabaseConnection(cancellationToken))
                {
                    var sql = "SELECT Id, Type, TagSourceInstanceID, TagSourceID, Document, LocalTimestamp from TagSourceInstanceCacheDocumentModel";
                    // Of the six selected columns, only index 0 (Id) and index 4 (Document) are
                    // read, so reordering the SELECT list shifts these indexes.
                    foreach (var tagSourceInstanceCacheDocumentRow in databaseConnection.ExecuteRows(sql))
                    {
                        var doc = JsonConvert.DeserializeObject<TagSource.SourceTagSourceInstanceCacheDocument>((string)tagSourceInstanceCacheDocumentRow[4], JsonSettingsProvider.GetSettings());
                        doc.Id = (int)tagSourceInstanceCacheDocumentRow[0];
                        yield return doc;
                    }
                }
            }
        }

        private System.Collections.Generic.IEnumerable<Server.SourceServer> ReadSourceServers(CancellationToken cancellationToken)
        {
            using (ScopeFactory.Create(nameof(ReadSourceServers), null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var databaseConnection = CreateDatabaseConnection(cancellationToken))
                {
                    var sql = "SELECT Id, Url, ReservedString1, ReservedString2, ReservedString3, LeftSideBarServerInfo, ApproveTagsType from Servers";
                    // Row indexes follow the SELECT order: ReservedString1 at index 2 becomes
                    // Token and ReservedString2 at index 3 becomes Username; index 4 is not
                    // mapped.
                    foreach (var serverRow in databaseConnection.ExecuteRows(sql))
                    {
                        var doc = new SourceServer()
                        {
                            Id = (int)serverRow[0],
                            Url = (string)serverRow[1],
                            Token = (string)serverRow[2],
                            Username = (string)serverRow[3],
                            LeftSideBarServerInfo = (ServerLeftSideBarInfo)serverRow[5],
                            ApproveTagsType = (ApproveServerTagsType)serverRow[6],
                        };

                        yield return doc;
                    }
                }
            }
        }

        private System.Collections.Generic.IEnumerable<SourceServerDocument> ReadServerDocuments(CancellationToken cancellationToken)
        {
            using (ScopeFactory.Create(nameof(ReadServerDocuments), null))
            using (var databaseConnection = CreateDatabaseConnection(cancellationToken))
            {
                var sql = "SELECT CreatedLocalDeviceId, Id from ServerDocumentModel";
                foreach (var serverDocumentRow in databaseConnection.ExecuteRows(sql))
                {
                    var doc = new SourceServerDocument
                    {
                        CreatedLocalDeviceId = (int)serverDocumentRow[0],
                        Id = (int)serverDocumentRow[1],
                    };
                    yield return doc;
                }
            }
        }
    }
}
