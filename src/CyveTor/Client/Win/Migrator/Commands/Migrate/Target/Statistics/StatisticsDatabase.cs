using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Shared.Storage.DocumentDb;
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase _documentDatabase;
        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Registers how group documents are stored: the key is the group name as Base64 of its
            // UTF-8 bytes, so a name like "Work" becomes "V29yaw==", and any name, including one
            // with spaces or symbols, maps to a stable key.
            _documentDatabase.Configure(DocumentConfiguration.Create<StatisticsGroupDto>()
                .Name(StringResolver.LookupString(7498))
                .IndexSource(function: s => s.StatisticsGroupId)
                .MapTo(keyFunction: s => s.Name, toKey: s => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)))
                .DateSource(function: s => s.UpdatedUtcTime)
                .LastUpdatedSource(function: s => s.Timestamp)
                .ApplyMetadata((s, metadata) => s.SetMetadata(Convert.ToInt32(metadata.Id), metadata.Timestamp, metadata.UpdatedUtcTime)));
        }
        /// <summary>
        /// A null Timestamp marks a group never stored, so it is created; any timestamp sends it to
        /// update. The returned instance replaces the caller's copy.
        /// </summary>
        public async Task<StatisticsGroupDto> SaveAsync(StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            if (statisticsGroup.Timestamp == null)
                return await _documentDatabase.CreateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            return await _documentDatabase.UpdateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Stores one old statistics row as a new group named by the row id, since groups are keyed
        /// by name. Its one group statistic is keyed by the row's group; the row's timeline, day,
        /// group list and duration have no place in the new group.
        /// </summary>
        public Task<StatisticsGroupDto> AddStatisticsGroup(SourceDbStatisticsGroup sourceGroup, CancellationToken cancellationToken)
        {
            var groupKey = sourceGroup.GroupId.ToString(CultureInfo.InvariantCulture);
            var statistics = StatisticsDto.CreateGroupStatisticsDto(key: groupKey, name: groupKey, color: 0, schemaName: null, statisticsType: null,
                groupKeys: new[] { new StatisticsGroupKeyDto(groupKey, 0) }, folderKeys: new string[0], @operator: null, isVisible: true);
            return SaveAsync(new StatisticsGroupDto(name: sourceGroup.Id.ToString(CultureInfo.InvariantCulture), statisticsGroupType: 0,
                displayOrder: sourceGroup.Id, chartType: null, groupBy: null, statistics: new[] { statistics }), cancellationToken);
        }
    }
}
