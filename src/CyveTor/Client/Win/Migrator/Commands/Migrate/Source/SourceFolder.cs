/*
 * Holds one source folder. The four-argument constructor fills the read-only fields and mirrors
 * folderId into Id and displayName into Name. The parameterless one leaves everything at its
 * default, to be filled property by property.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceFolder
    {
        public int FolderId { get; }

        public string DisplayName { get; }

        public int Color { get; }

        public string Key { get; set; }

        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            FolderId = folderId;
            DisplayName = displayName;
            Color = color;
            Key = key;
            Id = folderId;
            Name = displayName;
        }

        public SourceFolder()
        {
        }

        public int Id { get; set; }

        public DateTime CreatedAt { get; set; }

        public int FolderTypeId { get; set; }

        public string ParentKey { get; set; }

        public string Name { get; set; }

        public bool InternalIsDeleted { get; set; }

        /// <summary>
        /// Lower-cases Key with the invariant culture, so "Work" and "WORK" give the same hash; it
        /// is null when Key is null.
        /// </summary>
        public string KeyHash => Key?.ToLowerInvariant();

        public int SortOrder => Id;
    }
}
