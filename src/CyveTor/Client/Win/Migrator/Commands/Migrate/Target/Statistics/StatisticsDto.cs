/*
 * Describes one statistic inside a statistics group as an immutable object. The JSON constructor
 * takes every field, while the two factories fill the fields of one of two forms. The group form
 * carries keys, folder keys, an operator and visibility. The top form carries a top count, a top
 * type and a single folder key, and leaves the group-form fields null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        private readonly string _key;
        private readonly string _name;
        private readonly int _color;
        private readonly string _schemaName;
        private readonly string _statisticsType;
        private readonly int? _topCount;
        private readonly int? _topType;
        private readonly IReadOnlyList<StatisticsGroupKeyDto> _groupKeys;
        private readonly IReadOnlyList<string> _folderKeys;
        private readonly string _folderKey;
        private readonly string _operator;
        private readonly bool? _isVisible;
        public string Key => _key;
        public string Name => _name;
        public int Color => _color;
        public string SchemaName => _schemaName;
        public string StatisticsType => _statisticsType;
        public int? TopCount => _topCount;
        public int? TopType => _topType;
        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys => _groupKeys;
        public IReadOnlyList<string> FolderKeys => _folderKeys;
        public string FolderKey => _folderKey;
        public string Operator => _operator;
        public bool? IsVisible => _isVisible;
        /// <summary>
        /// Newtonsoft.Json matches these parameter names to JSON properties, so renaming a
        /// parameter changes which property it reads; fields absent from the JSON get null or zero.
        /// </summary>
        [JsonConstructor()]
        public StatisticsDto(string key, string name, int color, string schemaName, string statisticsType, int? topCount, int? topType, StatisticsGroupKeyDto[] groupKeys, string[] folderKeys, string folderKey, string @operator, bool? isVisible)
        {
            _key = key;
            _name = name;
            _color = color;
            _schemaName = schemaName;
            _statisticsType = statisticsType;
            _topCount = topCount;
            _topType = topType;
            // The array itself is stored, not copied, so later changes the caller makes to it show
            // through GroupKeys; FolderKeys behaves the same way.
            _groupKeys = groupKeys;
            _folderKeys = folderKeys;
            _folderKey = folderKey;
            _operator = @operator;
            _isVisible = isVisible;
        }
        /// <summary>
        /// The group form always sets topCount, topType and folderKey to null.
        /// </summary>
        public static StatisticsDto CreateGroupStatisticsDto(string key, string name, int color, string schemaName, string statisticsType, 
            StatisticsGroupKeyDto[] groupKeys, string[] folderKeys, string @operator, bool isVisible)
        {
            return new StatisticsDto(key: key, name: name, color: color, schemaName: schemaName, statisticsType: statisticsType, topCount: null, topType: null,
                groupKeys: groupKeys, folderKeys: folderKeys, folderKey: null, @operator: @operator, isVisible: isVisible);
        }
        /// <summary>
        /// The top form sets key, groupKeys, folderKeys, operator and isVisible to null, so code
        /// reading GroupKeys or FolderKeys must allow for null here.
        /// </summary>
        public static StatisticsDto CreateTopStatisticsDto(string name, int color, string schemaName, string statisticsType, int topCount, int topType, string folderKey)
        {
            return new StatisticsDto(key: null, name: name, color: color, schemaName: schemaName, statisticsType: statisticsType, topCount: topCount, topType: topType,
                groupKeys: null, folderKeys: null, folderKey: folderKey, @operator: null, isVisible: null);
        }
    }
}
