/*
 * Reads tag groups, their parent links and activities from a SQL Server Compact source database
 * and yields them lazily as Source records. Each method builds a SQL string, runs it through
 * OpenReadonly or a connection it opens itself, and maps each row's object array by column
 * position. Because results are yielded, queries run and connections stay open only while the
 * caller enumerates. GetGroupLists and GetActivities check the token before querying and again
 * before each row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceGroup> GetGroups(CancellationToken cancellationToken, params string[] groupNames)
        {
            // Builds one Text='name' term per name joined by OR, doubling single quotes so O'Neil
            // becomes 'O''Neil'; a null name becomes an empty-text match.
            string queryString = string.Join(" OR ", groupNames.Select(n => $"Text='{(n ?? string.Empty).Replace("'", "''")}'"));
            const string columns = @"Id, Text, GroupTypeInt, ComputerInt";

            // The row-value IN subquery keeps only rows whose whole Id, Text, GroupTypeInt,
            // ComputerInt tuple occurs more than once in Tag, so a named text appears in the
            // result only if such a duplicate row exists.
            string query = @"SELECT " + columns + @" FROM Tag WHERE (" + columns + @") IN (
SELECT "+columns+@" FROM Tag GROUP BY " + columns + @" HAVING COUNT(*) > 1)
and (" + queryString + @") ORDER BY (" + columns + @");";

            foreach (var rowData in OpenReadonly(query, cancellationToken))
            {
                // Row positions follow the columns constant: Id, Text, GroupTypeInt, ComputerInt.
                yield return new SourceGroup(Convert.ToInt32(rowData[0]), Convert.ToString(rowData[1]), Convert.ToInt32(rowData[2]), Convert.ToInt32(rowData[3]));
            }
        }

        public IEnumerable<SourceGroupList> GetGroupLists(CancellationToken cancellationToken, params int[] groupIds)
        {
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The ids are joined with commas, so {3, 7} gives "3,7". The list filters
                // TagTag.ChildGroupTypeInt and Tag.GroupTypeInt, so it matches group type values
                // rather than row ids.
                string queryString = string.Join(",", groupIds);
                // Groups parent rows by child, so a child listed under parents 1 and 4 maps to [1,
                // 4]. The map is loaded in full before the Tag query, so later lookups need no
                // further query while Tag rows stream.
                Dictionary<int, int[]> groupParents = connection.GetRowData($"SELECT ParentGroupId, ChildGroupId FROM TagTag WHERE ChildGroupTypeInt IN ({queryString})")
                    .Select(row => new { ParentId = Convert.ToInt32(row[0]), ChildId = Convert.ToInt32(row[1]) }).GroupBy(i => i.ChildId).ToDictionary(i => i.Key, i => i.Select(u => u.ParentId).ToArray());

                cancellationToken.ThrowIfCancellationRequested();
                string query = @"SELECT Id, GroupTypeInt, ActivityCount, Text FROM Tag WHERE GroupTypeInt IN (" + queryString + @")";
                foreach (object[] rowData in connection.GetRowData(query))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    int id = Convert.ToInt32(rowData[0]);
                    int groupTypeId = Convert.ToInt32(rowData[1]);
                    int itemCount = Convert.ToInt32(rowData[2]);
                    string text = Convert.ToString(rowData[3]);

                    // A group with no parent row in TagTag is a root group and gets no parent ids.
                    yield return new SourceGroupList(id, text, groupTypeId, itemCount, groupParents.TryGetValue(id, out var parentIds) ? parentIds : Array.Empty<int>());
                }
            }
        }

        public IEnumerable<SourceActivity> GetActivities(CancellationToken cancellationToken, int groupId)
        {
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Activities are filtered by comparing ComputerId with the groupId argument and
                // come back ordered by Id.
                string query = @"SELECT Id, ComputerId, StartTime, EndTime, Revision, CreatedAtMs, UpdatedAtMs, CreatedAtTicks, UpdatedAtTicks, GroupTypeInt "
                    + $"FROM Activity WHERE ComputerId = {groupId} ORDER BY ComputerId, Id";
                foreach (object[] rowData in connection.GetRowData(query))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Constructor arguments are positional: created and updated come from the tick
                    // columns 7 and 8, the duration is end minus start; indexes 5 and 6 are never read.
                    yield return new SourceActivity(Convert.ToInt32(rowData[0]), TimeUtil.ConvertUtcToLocal(Convert.ToInt64(rowData[2])),
                        TimeUtil.ConvertUtcToLocal(Convert.ToInt64(rowData[3])), Convert.ToInt32(rowData[4]),
                        TimeUtil.ConvertUtcToLocal(Convert.ToInt64(rowData[7])), TimeUtil.ConvertUtcToLocal(Convert.ToInt64(rowData[8])),
                        TimeSpan.FromTicks(Convert.ToInt64(rowData[3]) - Convert.ToInt64(rowData[2])));
                }
            }
        }

        public IEnumerable<SourceDbGroupStatistics> GetDbGroupStatistics(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                // Counts distinct Tag ids for each ComputerInt and GroupTypeInt pair. The select
                // order is type, computer, count, which matches the constructor arguments below.
                var query = @"select GroupTypeInt, ComputerInt, COUNT(DISTINCT Id)  FROM Tag GROUP BY ComputerInt, GroupTypeInt ";
                // An empty parameter list is passed because the query has no placeholders.
                foreach (object[] current in connection.GetRowData(query, Array.Empty<KeyValuePair<string, object>>()))
                {
                    yield return new SourceDbGroupStatistics(Convert.ToInt32(current[0]), Convert.ToInt32(current[1]), Convert.ToInt32(current[2]));
                }
            }
        }
    }
}
