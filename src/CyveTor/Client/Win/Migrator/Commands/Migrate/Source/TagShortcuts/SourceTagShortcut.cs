/*
 * Holds one source tag shortcut as plain settable properties. No constructor sets anything, so
 * reference fields such as TagGroups and Tag stay null and the dates stay at DateTime.MinValue
 * until assigned.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public class SourceTagShortcut
    {
        public string[] TagGroups { get; set; }

        public string Notes { get; set; }

        public string Key { get; set; }

        public int Id { get; set; }

        public DateTime CreatedAt { get; set; }

        public string CreatedBy { get; set; }

        public DateTime UpdatedAt { get; set; }

        public string UpdatedBy { get; set; }

        public string Tag { get; set; }

        public string Uid { get; set; }

        public string Properties { get; set; }

        public string Description { get; set; }

        public string Keys { get; set; }

        public bool IsKeyUsed { get; set; }

        public bool InternalIsDeleted { get; set; }
    }
}
