using System.Collections.Generic;
using System.Linq;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public enum EntityTypes
    {
        Folder,
        Group,
        GroupList,
        Activity
    }

    public sealed class EntitySchema
    {
        public EntitySchema(string keyColumn)
        {
            KeyColumn = keyColumn;
        }

        /// <summary>
        /// The value column that identifies the entity; null when the entity has no key.
        /// </summary>
        public string KeyColumn { get; }
    }

    public sealed class ChangeLogSchema
    {
        public ChangeLogSchema(string name, IReadOnlyDictionary<EntityTypes, EntitySchema> entities)
        {
            Name = name;
            Entities = entities;
        }

        public string Name { get; }

        public IReadOnlyDictionary<EntityTypes, EntitySchema> Entities { get; }
    }

    /// <summary>
    /// The known change log schemas, named like the source timelines they hold. They share one
    /// entity layout.
    /// </summary>
    public static class ChangeLogSchemas
    {
        private static readonly IReadOnlyDictionary<EntityTypes, EntitySchema> Entities = new Dictionary<EntityTypes, EntitySchema>
        {
            { EntityTypes.Folder, new EntitySchema("Key") },
            { EntityTypes.Group, new EntitySchema("Name") },
            { EntityTypes.GroupList, new EntitySchema("GroupIds") },
            { EntityTypes.Activity, new EntitySchema(null) }
        };

        public static readonly ChangeLogSchema Application = new ChangeLogSchema("Applications", Entities);
        public static readonly ChangeLogSchema Document = new ChangeLogSchema("Documents", Entities);
        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema("ComputerUsage", Entities);

        private static readonly ChangeLogSchema[] All = { Application, Document, ComputerUsage };

        /// <summary>
        /// The known schema of that name; for any other name a schema of that name with the shared layout.
        /// </summary>
        public static ChangeLogSchema Get(string name)
            => All.SingleOrDefault(s => s.Name == name) ?? new ChangeLogSchema(name, Entities);
    }
}
