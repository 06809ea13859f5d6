/*
 * Stores typed documents as JSON rows through the SQLite document provider, using the per-type
 * configurations that Configure registers. Creating draws a new id from a named sequence inside
 * the transaction. Updating finds the stored row by key or id, checks the timestamp when one is
 * configured, and then rewrites the row or falls back to creating. Every write stamps a fresh UTC
 * time, makes the timestamp string from it, and passes the key, date, JSON and index values to the
 * provider. The public methods run each operation in its own transaction and commit it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Stores documents as JSON in the Documents table, one collection per configured type. Ids come
    /// from the sequence "Document." + collection name; the key is the configured one, else the id.
    /// </summary>
    public class DocumentDatabase
    {
        /// <summary>
        /// Static, so the strictly increasing write time holds across every DocumentDatabase
        /// instance in the process.
        /// </summary>
        private static readonly object TimeLock = new object();
        private static DateTime _lastUpdatedUtcTime;

        private readonly SqliteDocumentDatabaseProvider _provider;
        private readonly SqliteSequence _sequence;
        /// <summary>
        /// Holds a DocumentConfiguration&lt;T&gt; for each T as object; a later Configure for the
        /// same type replaces the earlier one.
        /// </summary>
        private readonly Dictionary<Type, object> _configurations = new Dictionary<Type, object>();

        public DocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence)
        {
            _provider = provider;
            _sequence = sequence;
        }

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            _configurations[typeof(T)] = configuration;
        }

        public async Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            // The transaction commits only if the write finishes; an exception disposes it
            // uncommitted, which rolls it back.
            using (var transaction = await _provider.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await CreateInTransactionAsync(transaction, document, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        public async Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken)
        {
            using (var transaction = await _provider.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await UpdateInTransactionAsync(transaction, document, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        protected async Task<T> CreateInTransactionAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // Ids count per collection; for example, the collection "Settings" draws from the
            // sequence "Document.Settings".
            var id = await _sequence.NextAsync(transaction, "Document." + configuration.CollectionName, cancellationToken).ConfigureAwait(false);
            return await WriteAsync(transaction, configuration, document, id, false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the stored document with the same key (or, with no key, the same id); when there
        /// is none, creates it.
        /// </summary>
        protected async Task<T> UpdateInTransactionAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // With neither a key nor an id function there is nothing to match on, so rows stays
            // empty and the document is always created as new.
            IReadOnlyList<object[]> rows = new object[0][];
            if (configuration.KeyFunction != null)
                rows = await _provider.SelectAsync(transaction, configuration.CollectionName, "Key",
                    new object[] { configuration.KeyFunction(document) }, cancellationToken).ConfigureAwait(false);
            else if (configuration.IdFunction != null)
                rows = await _provider.SelectAsync(transaction, configuration.CollectionName, "Id",
                    new object[] { configuration.IdFunction(document) }, cancellationToken).ConfigureAwait(false);
            // When no stored row matches, the document is created with a new id instead of
            // failing.
            if (rows.Count == 0)
                return await CreateInTransactionAsync(transaction, document, cancellationToken).ConfigureAwait(false);

            // Column 2 is the stored timestamp. A document carries the timestamp it was read with,
            // so a mismatch means another write happened in between. The check is skipped when
            // LastUpdatedSource isn't set.
            if (configuration.TimestampFunction != null && configuration.TimestampFunction(document) != (string)rows[0][2])
                throw new DBConcurrencyException("The document was changed after it was read: " + configuration.CollectionName);
            // Keeps the stored id from column 0 and passes exists = true, so the provider is told
            // the row is already there.
            return await WriteAsync(transaction, configuration, document, Convert.ToInt32(rows[0][0]), true, cancellationToken).ConfigureAwait(false);
        }

        protected async Task<IReadOnlyList<T>> GetInTransactionAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // Documents are selected by their Key column; a null Keys list is passed to the
            // provider as null.
            var rows = await _provider.SelectAsync(transaction, configuration.CollectionName, "Key",
                query.Keys?.ToArray<object>(), cancellationToken).ConfigureAwait(false);
            // Columns used: 0 is the id, 2 the timestamp, 3 the updated time in round-trip format,
            // and 4 the JSON. RoundtripKind keeps the stored UTC kind when the time is parsed
            // back.
            return rows.Select(row => configuration.Apply(JsonConvert.DeserializeObject<T>((string)row[4]),
                new DocumentMetadata(Convert.ToInt32(row[0]), (string)row[2],
                    DateTime.Parse((string)row[3], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)))).ToList();
        }

        private async Task<T> WriteAsync<T>(IDatabaseTransaction transaction, DocumentConfiguration<T> configuration, T document,
            int id, bool exists, CancellationToken cancellationToken)
        {
            var updatedUtcTime = NextUpdatedUtcTime();
            // The timestamp is the time's ticks as 16 lower-case hex digits, so each write gives a
            // different string; for example, 255 ticks would give "00000000000000ff".
            var metadata = new DocumentMetadata(id, updatedUtcTime.Ticks.ToString("x16", CultureInfo.InvariantCulture), updatedUtcTime);
            // Metadata is applied before serializing, so both the stored JSON and the returned
            // document carry the new id and timestamp.
            document = configuration.Apply(document, metadata);
            // The key is computed after Apply, so a key function can use the applied metadata;
            // without a key function, the id's invariant text becomes the key. The updated-time
            // and date columns use ToIndexValue's round-trip format, and each index contributes
            // its name, value and uniqueness flag.
            await _provider.WriteAsync(transaction, exists, configuration.CollectionName, id,
                configuration.KeyFunction?.Invoke(document) ?? id.ToString(CultureInfo.InvariantCulture),
                metadata.Timestamp, DocumentConfiguration.ToIndexValue(updatedUtcTime),
                configuration.DateFunction == null ? null : DocumentConfiguration.ToIndexValue(configuration.DateFunction(document)),
                JsonConvert.SerializeObject(document),
                configuration.Indexes.Select(x => (x.Name, x.Value(document), x.Unique)).ToList(), cancellationToken).ConfigureAwait(false);
            return document;
        }

        private DocumentConfiguration<T> GetConfiguration<T>()
        {
            // An unconfigured type gets a new default configuration on every call: a collection
            // named after the type, no key or id function, and no indexes.
            return _configurations.TryGetValue(typeof(T), out var configuration)
                ? (DocumentConfiguration<T>)configuration
                : DocumentConfiguration.Create<T>();
        }

        /// <summary>
        /// Now, but always later than the previous write, so UpdatedUtcTime can be a unique index.
        /// </summary>
        private static DateTime NextUpdatedUtcTime()
        {
            lock (TimeLock)
            {
                var now = DateTime.UtcNow;
                // If the clock hasn't moved past the last value, for example two writes in the
                // same tick or the clock stepping back, the previous time plus one tick is used,
                // so values strictly increase within the process.
                _lastUpdatedUtcTime = now > _lastUpdatedUtcTime ? now : _lastUpdatedUtcTime.AddTicks(1);
                return _lastUpdatedUtcTime;
            }
        }
    }
}
