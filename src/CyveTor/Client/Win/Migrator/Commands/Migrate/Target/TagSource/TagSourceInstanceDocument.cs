/*
 * Stores one tag source instance: its service provider id, name, starting tags, approval flag and
 * free-form Settings. TagSourceInstanceId, UpdatedUtcTime and Timestamp are readonly and are set
 * only through the full constructor, which TagSourceInstanceDatabase calls with database metadata.
 * The remaining members have public setters.
 */
using System;
using System.Dynamic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDocument
    {
        readonly int _tagSourceInstanceId;
        string _serviceProviderId;
        string _name;
        string[] _startingTags;
        bool _isApprovedTagSource;
        /// <summary>
        /// Settings is an ExpandoObject, so its members are not checked at compile time, and
        /// readers must know the shape written for the instance's provider.
        /// </summary>
        ExpandoObject _settings;
        readonly DateTime _updatedUtcTime;
        readonly string _timestamp;

        public int TagSourceInstanceId => _tagSourceInstanceId;

        public string ServiceProviderId
        {
            get { return _serviceProviderId; }
            set { _serviceProviderId = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string[] StartingTags
        {
            get { return _startingTags; }
            set { _startingTags = value; }
        }

        public bool IsApprovedTagSource
        {
            get { return _isApprovedTagSource; }
            set { _isApprovedTagSource = value; }
        }

        public ExpandoObject Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public DateTime UpdatedUtcTime => _updatedUtcTime;

        public string Timestamp => _timestamp;

        /// <summary>
        /// Leaves the id at 0, UpdatedUtcTime at its default and Timestamp null, and the readonly
        /// fields keep those values for the object's lifetime.
        /// </summary>
        public TagSourceInstanceDocument()
        {

        }

        public TagSourceInstanceDocument(int tagSourceInstanceId, string serviceProviderId, string name,
            string[] startingTags, bool isApprovedTagSource, ExpandoObject settings,
            DateTime updatedUtcTime, string timestamp)
        {
            _tagSourceInstanceId = tagSourceInstanceId;
            _serviceProviderId = serviceProviderId;
            _name = name;
            _startingTags = startingTags;
            _isApprovedTagSource = isApprovedTagSource;
            _settings = settings;
            _updatedUtcTime = updatedUtcTime;
            _timestamp = timestamp;
        }
    }
}
