/*
 * Holds the identity and display text of a tag an activity carries, with its properties kept as a
 * single string.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The tag an activity carries.
    /// </summary>
    public class SourceTag
    {
        public bool HasId { get; set; }

        public Guid Guid { get; set; }

        public string Title { get; set; }

        public string Tooltip { get; set; }

        public string Properties { get; set; }
    }
}
