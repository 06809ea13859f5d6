using System;
using System.Collections.Generic;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Selects the documents of a collection: all, or those with the given keys.
    /// </summary>
    public class DocumentQuery
    {
        public static readonly DocumentQuery All = new DocumentQuery(null);

        private DocumentQuery(IReadOnlyList<string> keys)
        {
            Keys = keys;
        }

        public IReadOnlyList<string> Keys { get; }

        public DocumentQuery WithKeys(params string[] keys)
        {
            return new DocumentQuery(keys);
        }
    }

    /// <summary>
    /// What the store keeps beside a document: its id, the token of its last write and that
    /// write's time.
    /// </summary>
    public class DocumentMetadata
    {
        public DocumentMetadata(int id, string timestamp, DateTime updatedUtcTime)
        {
            Id = id;
            Timestamp = timestamp;
            UpdatedUtcTime = updatedUtcTime;
        }

        public int Id { get; }
        public string Timestamp { get; }
        public DateTime UpdatedUtcTime { get; }
    }
}
