namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable timeline record; every value is set once in the constructor and never changes
    /// after.
    /// </summary>
    public class SourceTimeline
    {
        public int TimelineId { get; }

        public string TypeName { get; }

        public string DisplayName { get; }

        public int DisplayOrder { get; }

        public string GenericTypeName { get; }

        public string SourceTypeName { get; }

        public string SourceAddress { get; }

        public int UpdateInterval { get; }

        public string TextData { get; }

        public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName,
            string sourceTypeName, string sourceAddress, int updateInterval, string textData)
        {
            TimelineId = timelineId;
            TypeName = typeName;
            DisplayName = displayName;
            DisplayOrder = displayOrder;
            GenericTypeName = genericTypeName;
            SourceTypeName = sourceTypeName;
            SourceAddress = sourceAddress;
            UpdateInterval = updateInterval;
            TextData = textData;
        }
    }
}
