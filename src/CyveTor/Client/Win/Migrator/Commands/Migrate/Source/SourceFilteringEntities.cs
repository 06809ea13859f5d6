/*
 * Holds data read from a migration source: database settings and activities. SourceActivity can be
 * filled two ways, through the full constructor backing the read-only properties or through the
 * settable Id, time and group properties, and the two sets are not kept in step apart from the
 * group id they share.
 */
using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceDatabaseSettings
    {
        private readonly string _databaseId;
        private readonly string _instanceName;
        private readonly bool? _isDefaultInstanceName;

        public string DatabaseId
        {
            get { return _databaseId; }
        }

        public string InstanceName
        {
            get { return _instanceName; }
        }

        public bool? IsDefaultInstanceName
        {
            get { return _isDefaultInstanceName; }
        }

        /// <summary>
        /// Id, instance name and default-instance flag are fixed here; ServerUrl, IsServerEnabled
        /// and Values are set afterwards and stay null until then.
        /// </summary>
        public SourceDatabaseSettings(string databaseId, string instanceName, bool? isDefaultInstanceName)
        {
            _databaseId = databaseId;
            _instanceName = instanceName;
            _isDefaultInstanceName = isDefaultInstanceName;
        }

        public string ServerUrl { get; set; }

        public bool? IsServerEnabled { get; set; }

        public Dictionary<string, string> Values { get; set; }
    }

    public class SourceActivity
    {
        private readonly int _activityId;
        private readonly string _displayName;
        /// <summary>
        /// Not readonly because the ActivityGroupId setter writes it too.
        /// </summary>
        private int? _groupId;
        private readonly int? _groupListId;
        private readonly DateTimeOffset _startTime;
        private readonly DateTimeOffset _endTime;
        private readonly string _textData;

        public int ActivityId
        {
            get { return _activityId; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public int? GroupId
        {
            get { return _groupId; }
        }

        public int? GroupListId
        {
            get { return _groupListId; }
        }

        public DateTimeOffset StartTime
        {
            get { return _startTime; }
        }

        public DateTimeOffset EndTime
        {
            get { return _endTime; }
        }

        public string TextData
        {
            get { return _textData; }
        }

        /// <summary>
        /// Fills the read-only fields; Id, StartLocalTime and EndLocalTime keep their defaults.
        /// </summary>
        public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData)
        {
            _activityId = activityId;
            _displayName = displayName;
            _groupId = groupId;
            _groupListId = groupListId;
            _startTime = startTime;
            _endTime = endTime;
            _textData = textData;
        }

        public SourceActivity()
        {
        }

        /// <summary>
        /// Sets only Id, StartLocalTime and EndLocalTime; the read-only fields such as ActivityId
        /// and StartTime stay at their defaults.
        /// </summary>
        public SourceActivity(int id, DateTime startLocalTime, DateTime endLocalTime, int revision, DateTime createdAt,
            DateTime updatedAt, TimeSpan duration)
        {
            Id = id;
            StartLocalTime = startLocalTime;
            EndLocalTime = endLocalTime;
        }

        public long Id { get; set; }

        public long TimelineId { get; set; }

        /// <summary>
        /// The same group as GroupId.
        /// </summary>
        public long ActivityGroupId
        {
            // A null group reads as 0, so through this property no group and group 0 look the
            // same.
            get { return _groupId ?? 0; }
            // The explicit cast drops the high bits in the default unchecked context, e.g.
            // 2147483648 becomes -2147483648.
            set { _groupId = (int)value; }
        }

        public bool IsDeleted { get; set; }

        public DateTime StartLocalTime { get; set; }

        public DateTime EndLocalTime { get; set; }

        public SourceTag Tag { get; set; }
    }
}
