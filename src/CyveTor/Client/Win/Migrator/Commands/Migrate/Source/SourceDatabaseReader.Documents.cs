/*
 * Reads legacy records out of a SQL Server Compact database so the migrator can carry them over:
 * three JSON-valued settings, rows from the timeline, tag source, server, share and FreshBooks
 * tables, and named sequence counters. Each public method opens its own connection through
 * OpenConnection, runs a single query inside a named instrumentation marker, and disposes the
 * connection when it finishes. The setting readers return at once with a deserialized object or
 * null. The table readers are lazy iterators that turn each row into a record by column position,
 * and their connection stays open only while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using System.Data.SqlServerCe;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Reads the LastPomodoroTag entry of the Setting table, whose Description column holds the
        /// value as JSON. Returns null when the scalar query yields null. Otherwise it returns
        /// whatever the shared JSON settings deserialize.
        /// </summary>
        public SourceLastPomodoroTag? GetLastPomodoroTag(CancellationToken cancellationToken = default)
        {
            // The marker is labelled GetLastInfoAboutOpenedTag rather than after this method, so
            // timing traces list this read under that name.
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetLastInfoAboutOpenedTag"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string sql =
                        "select [Description] from [Setting] where Name = @Name";

                    // The setting name is passed as a parameter, not spliced into the SQL, so one
                    // query text serves all three setting readers.
                    string? settingJson =
                        connection.ExecuteScalar<string>(sql, new KeyValuePair<string, object>("@Name", "LastPomodoroTag"));

                    // A null scalar short-circuits before JsonConvert runs, so a missing setting
                    // gives null instead of a deserialization call on null input.
                    return settingJson == null ? null : JsonConvert.DeserializeObject<SourceLastPomodoroTag>(settingJson, JsonSettingsProvider.GetSettings());
                }
            }
        }

        /// <summary>
        /// Same lookup as GetLastPomodoroTag, but for the RecentSearches setting and its type.
        /// </summary>
        public SourceRecentSearches? GetRecentSearches(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetRecentSearches"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    string sql =
                        "select [Description] from [Setting] where Name = @Name";

                    string? settingJson =
                        connection.ExecuteScalar<string>(sql, new KeyValuePair<string, object>("@Name", "RecentSearches"));

                    return settingJson == null ? null : JsonConvert.DeserializeObject<SourceRecentSearches>(settingJson, JsonSettingsProvider.GetSettings());
                }
            }
        }

        /// <summary>
        /// Same lookup again, for the QuickBooksExport setting, deserialized into the export
        /// settings type with the same shared serializer settings.
        /// </summary>
        public SourceQuickBooksExportSettings? GetQuickBooksExportSettings(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetQuickBooksExportSettings"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string sql =
                        "select [Description] from [Setting] where Name = @Name";

                    string? settingJson =
                        connection.ExecuteScalar<string>(sql, new KeyValuePair<string, object>("@Name", "QuickBooksExport"));

                    return settingJson == null ? null : JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(settingJson, JsonSettingsProvider.GetSettings());
                }
            }
        }


        /// <summary>
        /// Iterator method: no connection is opened and no query runs until the caller starts
        /// enumerating. The using blocks keep the connection open across every yield and close it
        /// when enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelinesFromTimelineTable(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetTimelines"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string sql =
                        "select [Guid]" +
                        ",[Name]" +
                        ",[Description]" +
                        ",[Url]" +
                        ",[UrlUsername]" +
                        ",[EncryptedUrlPassword]" +
                        ",[IsPublic]" +
                        ",IsTimelineCollectionNode" +
                        ",TimelineProvider" +
                        " from [Timeline]";

                    // Each row comes back as an object array whose order matches the select list,
                    // so the casts below depend on that order.
                    IEnumerable<object[]> rows = connection.ExecuteReaderEnumerable(sql);
                    foreach (object[] row in rows)
                    {
                        // This reader checks for cancellation on every row, not only before the
                        // query, so a long enumeration can stop between rows.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Only positions 0, 1, 2 and 6 feed the record, and position 6 is IsPublic
                        // in the select list. If a column is added or moved in the SQL, these
                        // indexes must be updated.
                        yield return new SourceTimeline(
                            Guid: (string)row[0],
                            Name: (string?)row[1],
                            Description: (string?)row[2],
                            IsPublic: (bool)row[6]
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Streams every TagSourceInstanceDocument row lazily in the same way as the timeline
        /// reader. Here cancellation is checked only once, before the query.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetTagSourceInstanceDocuments"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    string sql =
                        "select [Id]" +
                        ",[TagSourceInstanceId]" +
                        ",[Document]" +
                        ",[Modified]" +
                        " from [TagSourceInstanceDocument]";

                    IEnumerable<object[]> rows = connection.ExecuteReaderEnumerable(sql);
                    foreach (object[] row in rows)
                    {
                        // The Id column fills the record's Guid parameter. The casts assume Id,
                        // TagSourceInstanceId and Document are strings and Modified is a DateTime
                        // in each row.
                        yield return new SourceTagSourceInstanceDocument(
                            Guid: (string) row[0],
                            TagSourceInstanceId: (string) row[1],
                            Document: (string) row[2],
                            Modified: (DateTime) row[3]
                        );
                    }
                } 
            }
        }

        /// <summary>
        /// Streams the TagSourceInstanceCache rows, which carry two optional JSON payload columns
        /// per tag source instance.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetTagSourceInstanceCacheDocuments"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    string sql =
                        "select [Id]" +
                        ",[TagSourceInstanceId]" +
                        ",[AdditionalDataJson]" +
                        ",[AdditionalData2Json]" +
                        " from [TagSourceInstanceCache]";

                    IEnumerable<object[]> rows = connection.ExecuteReaderEnumerable(sql);
                    foreach (object[] row in rows)
                    {
                        // The two JSON columns are cast as nullable strings and passed through
                        // unparsed, so interpreting them is left to the consumer of the record.
                        yield return new SourceTagSourceInstanceCacheDocument(
                            Guid: (string) row[0],
                            TagSourceInstanceId: (string) row[1],
                            AdditionalDataJson: (string?) row[2],
                            AdditionalData2Json: (string?) row[3]
                        );
                    }
                } 
            }
        }


        /// <summary>
        /// Streams Server rows lazily. The connection stays open until the caller finishes
        /// enumerating or disposes the enumerator.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetServers"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    string sql =
                        "select [ServerId]" +
                        ",[ServerName]" +
                        ",[Url]" +
                        ",[Username]" +
                        ",[EncryptedPassword]" +
                        ",IsDefault" +
                        ",RemoveTravelTags" +
                        ",IsManicCentralServer" +
                        ",TimelineListOkOn" +
                        ",TimelineListRequestedOn" +
                        " from [Server]";

                    IEnumerable<object[]> rows = connection.ExecuteReaderEnumerable(sql);
                    foreach (object[] row in rows)
                    {
                        // Positions 0 to 5 map one-to-one onto the record. The record then takes
                        // TimelineListOkOn from position 8 and TimelineListRequestedOn from
                        // position 9, skipping positions 6 and 7 of the select list.
                        yield return new SourceServer(
                            ServerId: (string) row[0],
                            ServerName: (string?) row[1],
                            Url: (string) row[2],
                            Username: (string) row[3],
                            EncryptedPassword: (string?) row[4],
                            IsDefault: (bool) row[5],
                            TimelineListOkOn: (DateTime?) row[8],
                            TimelineListRequestedOn: (DateTime?) row[9]
                        );
                    }
                } 
            }
        }

        /// <summary>
        /// Streams ServerDocument rows, with Id mapped to the record's Guid and ServerId linking
        /// each document to a row from GetServers.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetServerDocuments"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    string sql =
                        "select [Id]" +
                        ",[ServerId]" +
                        ",[Document]" +
                        ",[Modified]" +
                        " from [ServerDocument]";

                    IEnumerable<object[]> rows = connection.ExecuteReaderEnumerable(sql);
                    foreach (object[] row in rows)
                    {
                        // Document is cast as a non-nullable string here, unlike the nullable
                        // Document in the FreshBooks reader.
                        yield return new SourceServerDocument(
                            Guid: (string) row[0],
                            ServerId: (string) row[1],
                            Document: (string) row[2],
                            Modified: (DateTime) row[3]
                        );
                    }
                } 
            }
        }

        /// <summary>
        /// Streams TimelineShare rows, each pairing a local TimelineGuid with a ServerTimelineGuid
        /// on the server given by ServerId.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetTimelineShares"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    string sql =
                        "select [ServerId]" +
                        ",[TimelineGuid]" +
                        ",[ServerTimelineGuid]" +
                        ",[ReadOnly]" +
                        ",[LastSyncFinishedOn]" +
                        " from [TimelineShare]";

                    IEnumerable<object[]> rows = connection.ExecuteReaderEnumerable(sql);
                    foreach (object[] row in rows)
                    {
                        // LastSyncFinishedOn is read as a nullable DateTime, while ReadOnly is
                        // cast straight to bool.
                        yield return new SourceTimelineShare(
                            ServerId: (string) row[0],
                            TimelineGuid: (string) row[1],
                            ServerTimelineGuid: (string) row[2],
                            ReadOnly: (bool) row[3],
                            LastSyncFinishedOn: (DateTime?) row[4]
                        );
                    }
                } 
            }
        }

        /// <summary>
        /// Streams FreshBooksDailyTimeEntryPerProjectDocument rows. Each row is keyed by Id and
        /// carries a DailyTimeEntryDateUniqueIdentifier string and a Modified timestamp.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken = default)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.GetFreshBooksDailyTimeEntryPerProjectDocuments"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    string sql =
                        "select [Id]" +
                        ",[DailyTimeEntryDateUniqueIdentifier]" +
                        ",[Document]" +
                        ",[Modified]" +
                        " from [FreshBooksDailyTimeEntryPerProjectDocument]";

                    IEnumerable<object[]> rows = connection.ExecuteReaderEnumerable(sql);
                    foreach (object[] row in rows)
                    {
                        // Document is cast to a nullable string, so a row may carry no document
                        // body.
                        yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument(
                            Guid: (string) row[0],
                            DailyTimeEntryDateUniqueIdentifier: (string) row[1],
                            Document: (string?) row[2],
                            Modified: (DateTime) row[3]
                        );
                    }
                } 
            }
        }
        
        /// <summary>
        /// Looks up the stored Value of one named counter in the _zzzSequence table and returns the
        /// scalar as a nullable int.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken = default)
        {
            // The sequence name is part of the marker label, so each sequence shows up as its own
            // entry in timing traces.
            using (TimelineDb.Instrumentation.CodeMarkers.Marker($"SourceDatabaseReader.GetSequenceValue-{sequenceName}"))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    string sql = "select Value from [_zzzSequence] where SequenceName=@SequenceName";
                    // The name is bound as the @SequenceName parameter rather than concatenated
                    // into the SQL.
                    return connection.ExecuteScalar<int?>(sql, new KeyValuePair<string, object>("@SequenceName", sequenceName));
                }
            }
        }

        /// <summary>
        /// Opens a connection from the connectionString field and applies the compatibility
        /// settings before handing it out. The caller owns the returned connection and must dispose
        /// it, which every method here does with a using block.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using (TimelineDb.Instrumentation.CodeMarkers.Marker("SourceDatabaseReader.Connect"))
            {
                // Checking cancellation before connecting means a cancelled token throws without
                // opening a connection.
                cancellationToken.ThrowIfCancellationRequested();
                var connection = SqlCeConnectionBuilder.Connect(connectionString);
                // SetCompatibility runs on every new connection before any query, so each reader
                // above works with a connection that has already been configured.
                SqlCeConnectionBuilder.SetCompatibility(connection);
                return connection;
            }
        }
    }
}
