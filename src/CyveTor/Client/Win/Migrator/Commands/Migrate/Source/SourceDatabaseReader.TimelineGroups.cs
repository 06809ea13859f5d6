/*
 * Reads tag folders and timeline groups from the source database by building one SQL text per
 * call: a looked-up prefix, the caller's values joined with a looked-up separator, and a looked-up
 * suffix. Each result row is then streamed into a SourceFolder or SourceGroup. Every method is an
 * iterator, so the scope and connection open only when enumeration begins and are disposed when it
 * ends or the enumerator is disposed. Cancellation is checked before the query runs and again
 * before each row.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceFolder> GetTagFolders(CancellationToken cancellationToken, params string[] folderPaths)
        {
            using var scope = ScopeFactory.BeginScope(StringResolver.LookupString(2233), null);
            using var connection = OpenDatabase(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // Folder paths pass through NormalizeText before joining, as group names do in the
            // string overload of GetTimelineGroups, while the int overload joins ids unchanged.
            var sql = string.Concat(
                StringResolver.LookupString(2266),
                string.Join(StringResolver.LookupString(8180), folderPaths.Select(GroupingSelectors.Instance.NormalizeText)),
                StringResolver.LookupString(2270));
            foreach (var row in connection.RunQuery(sql))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var values = row.AsValues();

                // Columns are read by position, so the query's select order must match these four
                // constructor arguments.
                yield return new SourceFolder(
                    values[0].AsInt().Value,
                    values[1].AsStringOrNull(),
                    values[2].AsInt().Value,
                    values[3].AsStringOrNull());
            }
        }

		public IEnumerable<SourceGroup> GetTimelineGroups(CancellationToken cancellationToken, int[] groupIds)
		{
			using var scope = ScopeFactory.BeginScope(StringResolver.LookupString(2551), null);
			using var connection = OpenDatabase(cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();
			var sql = string.Concat(
				StringResolver.LookupString(2050),
				string.Join<int>(StringResolver.LookupString(8180), groupIds),
				StringResolver.LookupString(2270));
			foreach (var row in connection.RunQuery(sql))
			{
				cancellationToken.ThrowIfCancellationRequested();
				yield return CreateGroup(row.AsValues());
			}
		}

		public IEnumerable<SourceGroup> GetTimelineGroups(CancellationToken cancellationToken, string[] groupNames)
		{
			using var scope = ScopeFactory.BeginScope(StringResolver.LookupString(2551), null);
			using var connection = OpenDatabase(cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();
			var sql = string.Concat(
				StringResolver.LookupString(2528),
				string.Join(StringResolver.LookupString(8180), groupNames.Select(GroupingSelectors.Instance.NormalizeText)),
				StringResolver.LookupString(2270));
			foreach (var row in connection.RunQuery(sql))
			{
				cancellationToken.ThrowIfCancellationRequested();
				yield return CreateGroup(row.AsValues());
			}
		}

		/// <summary>
		/// Both GetTimelineGroups overloads call this, so their queries must return the same ten
		/// columns in this order. Columns 3 and 4 are passed without .Value, while columns 0, 2, 8
		/// and 9 are unwrapped with .Value.
		/// </summary>
		private static SourceGroup CreateGroup(dynamic values)
		{
			return new SourceGroup(
				values[0].AsInt().Value,
				values[1].AsStringOrNull(),
				values[2].AsInt().Value,
				values[3].AsInt(),
				values[4].AsInt(),
				values[5].AsString(),
				values[6].AsStringOrNull(),
				values[7].AsStringOrNull(),
				values[8].AsDateTime().Value,
				values[9].AsDateTime().Value);
		}
    }
}
