/*
 * Stores statistics groups in a document database and adds group statistics to them. The
 * constructor registers how a group document is indexed, keyed, dated and stamped. The
 * ApplyMetadata callback copies id, timestamp and update time onto the group through SetMetadata,
 * which returns a new copy. SaveAsync picks create or update by whether the group carries a
 * timestamp. AddStatisticsGroup builds the new or changed group and passes it to SaveAsync.
 */
using Shared.Storage.DocumentDb;
using System;
using System.Linq;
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
            // The key is the Base64 form of the name's UTF-8 bytes, so the name "AB" (bytes 0x41
            // 0x42) maps to the key "QUI=".
            _documentDatabase.Configure(DocumentConfiguration.Create<StatisticsGroupDto>()
                .Name(StringResolver.LookupString(7498))
                .IndexSource(function: s => s.StatisticsGroupId)
                .MapTo(keyFunction: s => s.Name, toKey: s => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)))
                .DateSource(function: s => s.UpdatedUtcTime)
                .LastUpdatedSource(function: s => s.Timestamp)
                .ApplyMetadata((s, metadata) => s.SetMetadata(metadata.Id, metadata.Timestamp, metadata.UpdatedUtcTime)));
        }
        public async Task<StatisticsGroupDto> SaveAsync(StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            // A null timestamp marks a group that has not been stored yet, as built by the short
            // StatisticsGroupDto constructor. Either branch returns the object the database gives
            // back, not the one passed in.
            if (statisticsGroup.Timestamp == null)
                return await _documentDatabase.CreateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            return await _documentDatabase.UpdateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Adds a group statistic of one group of a schema to the statistics group of that name: a
        /// group not yet stored (null) is created, a stored one is updated, and a statistic it
        /// already holds adds nothing.
        /// </summary>
        public Task<StatisticsGroupDto> AddStatisticsGroup(StatisticsGroupDto statisticsGroup, string name, int displayOrder, string schemaName,
            string groupName, CancellationToken cancellationToken)
        {
            // A statistic counts as a duplicate only if both schema name and key match, so the
            // same group name under another schema is still added.
            if (statisticsGroup != null && statisticsGroup.Statistics.Any(s => s.SchemaName == schemaName && s.Key == groupName))
                return Task.FromResult(statisticsGroup);
            // The group name serves as both key and display name, with one group key of report
            // group type 0 and no folder keys.
            var statistics = new[] { StatisticsDto.CreateGroupStatisticsDto(key: groupName, name: groupName, color: 0, schemaName: schemaName, statisticsType: null,
                groupKeys: new[] { new StatisticsGroupKeyDto(groupName, 0) }, folderKeys: new string[0], @operator: null, isVisible: true) };
            // An existing group keeps all its settings and gets the statistic appended at the end;
            // Update keeps its id and timestamp, so SaveAsync updates rather than creates it.
            return SaveAsync(statisticsGroup == null
                ? new StatisticsGroupDto(name: name, statisticsGroupType: 0, displayOrder: displayOrder, chartType: null, groupBy: null, statistics: statistics)
                : statisticsGroup.Update(statisticsGroup.Name, statisticsGroup.StatisticsGroupType, statisticsGroup.DisplayOrder, statisticsGroup.ChartType,
                    statisticsGroup.GroupBy, statisticsGroup.Statistics.Concat(statistics).ToArray()), cancellationToken);
        }
    }
}
