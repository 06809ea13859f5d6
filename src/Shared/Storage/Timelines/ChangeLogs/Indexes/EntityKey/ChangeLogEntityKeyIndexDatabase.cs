/*
 * Records the entity keys of changes in ChangeLogEntityKeys, with each row tagged by the key of
 * the log it belongs to. Each EntityKeyItem becomes one row, and enums are stored as their names.
 * The table is created inside the caller's transaction if it is missing, before any rows are
 * inserted.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>
    /// One entity's key and the operation that produced it, as it is written to the index.
    /// </summary>
    public sealed class EntityKeyItem
    {
        public EntityKeyItem(EntityTypes type, string key, OperationType operation, int entityId)
        {
            Type = type;
            Key = key;
            Operation = operation;
            EntityId = entityId;
        }

        public EntityTypes Type { get; }

        public string Key { get; }

        public OperationType Operation { get; }

        public int EntityId { get; }
    }

    /// <summary>
    /// Callers supply the transaction, so the index rows are committed or dropped together with the
    /// rest of that transaction.
    /// </summary>
    public interface IChangeLogEntityKeyIndexDatabase
    {
        Task AddAsync(IDatabaseTransaction transaction, ChangeLog changeLog, EntityKeyItem[] items, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Stores the entity keys of every change log in one table, each row tagged with its log's key.
    /// </summary>
    public class ChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
        /// <summary>
        /// The column order must match the value order of the DbRow built in AddAsync.
        /// </summary>
        private static readonly DbTable Table = new DbTable("ChangeLogEntityKeys", "ChangeLogKey", "EntityType", "Key", "Operation", "EntityId");

        public async Task AddAsync(IDatabaseTransaction transaction, ChangeLog changeLog, EntityKeyItem[] items, CancellationToken cancellationToken)
        {
            // This statement runs on every call, so the table exists before the first insert. An
            // empty item array still creates the table but inserts nothing.
            await transaction.ExecuteAsync(
                "CREATE TABLE IF NOT EXISTS ChangeLogEntityKeys (ChangeLogKey TEXT NOT NULL, EntityType TEXT NOT NULL, Key TEXT NOT NULL, Operation TEXT NOT NULL, EntityId INTEGER NOT NULL)",
                Array.Empty<DbQueryParameter>(), cancellationToken).ConfigureAwait(false);
            // Enum values are stored by name. For example, EntityTypes.GroupList is stored as
            // "GroupList" and OperationType.Add as "Add".
            await transaction.InsertAsync(Table,
                items.Select(i => new DbRow(changeLog.Key, i.Type.ToString(), i.Key, i.Operation.ToString(), i.EntityId)),
                cancellationToken).ConfigureAwait(false);
        }
    }
}
