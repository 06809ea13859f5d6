/*
 * Plain carriers for rows the old client kept per server: documents a server held and the
 * timelines it shared. Each has a parameterless constructor, and one that fills only the columns a
 * row supplies, so the remaining numeric properties stay 0 until set.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A document a server kept in the old client.
    /// </summary>
    public class SourceServerDocument
    {
        public SourceServerDocument()
        {
        }

        /// <summary>
        /// Id, CreatedLocalDeviceId and Revision are not among the arguments, so they stay 0 here.
        /// </summary>
        public SourceServerDocument(string Guid, string ServerId, string Document, DateTime Modified)
        {
            this.Guid = Guid;
            this.ServerId = ServerId;
            this.Document = Document;
            this.Modified = Modified;
        }

        public int Id { get; set; }
        public int CreatedLocalDeviceId { get; set; }
        public int Revision { get; set; }
        public string Guid { get; set; }
        public string ServerId { get; set; }
        public string Document { get; set; }
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// A timeline shared through a server.
    /// </summary>
    public class SourceTimelineShare
    {
        public SourceTimelineShare()
        {
        }

        /// <summary>
        /// A row of the share table; ServerId is parsed into a number.
        /// </summary>
        public SourceTimelineShare(string ServerId, string TimelineGuid, string ServerTimelineGuid, bool ReadOnly, DateTime? LastSyncFinishedOn)
        {
            // A numeric ServerId converts as expected, so "12" becomes 12; a non-numeric or null
            // ServerId makes TryParse fail, and the value becomes 0.
            this.ServerId = int.TryParse(ServerId, out var id) ? id : 0;
            this.TimelineGuid = TimelineGuid;
            this.ServerTimelineGuid = ServerTimelineGuid;
            this.ReadOnly = ReadOnly;
            this.LastSyncFinishedOn = LastSyncFinishedOn;
        }

        public int Id { get; set; }
        public int Revision { get; set; }
        public int ServerId { get; set; }
        public string Type { get; set; }
        public string ApiFunction { get; set; }
        public string TimelineGuid { get; set; }
        public string ServerTimelineGuid { get; set; }
        public bool ReadOnly { get; set; }
        public DateTime? LastSyncFinishedOn { get; set; }
    }
}
