/*
 * Streams each row of the FreshBooks query cache table as a document object. Because the method
 * yields, the query runs only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        private IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> ReadFreshBooksQueryCacheDocuments(CancellationToken cancellation)
        {
            foreach (var row in ExecuteQuery("FreshBooksQueryCacheDocument",
                "SELECT FreshBooksQueryCacheDocumentId, ViewSaveName, PeriodTimestamp, " + 
                "RequestTimestamp, Json, Json256Value, TimeZone FROM FreshBooksQueryCacheDocument;",
                TransactionLevel.ReadUncommitted, cancellation))
            {
                // Skips null rows and any row whose column count differs from the seven selected
                // columns, so the index reads below stay in range.
                if (row == null || row.Length != 7) continue;

                // DBNull text and blob columns become null. Convert.ToString turns a DBNull
                // timestamp into an empty string, and Convert.ToInt32 throws on a DBNull id.
                yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument
                {
                    FreshBooksQueryCacheDocumentId = Convert.ToInt32(row[0]),
                    ViewSaveName = row[1] == DBNull.Value ? null : (string)row[1],
                    PeriodTimestamp = Convert.ToString(row[2]),
                    RequestTimestamp = Convert.ToString(row[3]),
                    Json = row[4] == DBNull.Value ? null : (byte[])row[4],
                    Json256Value = row[5] == DBNull.Value ? null : (string)row[5],
                    TimeZone = row[6] == DBNull.Value ? null : (string)row[6],
                };
            }
        }
    }
}
