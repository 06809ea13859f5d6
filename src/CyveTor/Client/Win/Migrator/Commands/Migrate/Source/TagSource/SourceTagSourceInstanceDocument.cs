/*
 * Holds one tag source instance document: its settings fields plus the raw table row fields Guid,
 * Document and Modified. Id is an alias over DocumentId, so the row constructor's parsed id can be
 * read through either property.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceInstanceDocument
    {
        public string ServiceProviderId { get; set; }

        public string Name { get; set; }

        public string[] StartingTags { get; set; }

        public bool IsApprovedTagSource { get; set; }

        public string SerializedSettings { get; set; }

        public int DocumentId { get; set; }

        public SourceTagSourceInstanceDocument()
        {
        }

        /// <summary>
        /// A row of the document table; a numeric TagSourceInstanceId becomes DocumentId.
        /// </summary>
        public SourceTagSourceInstanceDocument(string Guid, string TagSourceInstanceId, string Document, DateTime Modified)
        {
            this.Guid = Guid;
            // A null or non-numeric id becomes 0, for example "7" gives 7 and "x7" gives 0.
            // Document is stored raw, and the settings fields stay unset.
            DocumentId = int.TryParse(TagSourceInstanceId, out var id) ? id : 0;
            this.Document = Document;
            this.Modified = Modified;
        }

        /// <summary>
        /// The instance's row id: the same value as DocumentId.
        /// </summary>
        public int Id
        {
            get { return DocumentId; }
            set { DocumentId = value; }
        }

        public string Guid { get; set; }

        public string Document { get; set; }

        public DateTime Modified { get; set; }
    }
}
