using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Carries the mappings from source ids to target objects. Callers fill the exposed
    /// dictionaries directly.
    /// </summary>
    public class MigrationInfo
    {
        private readonly Dictionary<int, string> _sourceServerIdToTargetServerIdMap;
        private readonly Dictionary<int, ViewTimeline> _sourceTimelineIdToTargetTimelineMap;

        public MigrationInfo()
        {
            _sourceTimelineIdToTargetTimelineMap = new Dictionary<int, ViewTimeline>();
            _sourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
        }

        public Dictionary<int, string> SourceServerIdToTargetServerIdMap
        {
            get { return _sourceServerIdToTargetServerIdMap; }
        }

        /// <summary>
        /// Null until SetPrimaryServer is called with a value.
        /// </summary>
        public int? PrimarySourceServerId { get; private set; }

        public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap
        {
            get { return _sourceTimelineIdToTargetTimelineMap; }
        }

        /// <summary>
        /// The id of the server settings already in the target, if any.
        /// </summary>
        public int? ExistingServerSettingsId { get; set; }

        /// <summary>
        /// A server tags source migrates only when its ApiVersion equals this.
        /// </summary>
        public string TargetManicTimeApiVersion { get; set; }

        public void SetPrimaryServer(int? primarySourceServerId)
        {
            PrimarySourceServerId = primarySourceServerId;
        }
    }
}
