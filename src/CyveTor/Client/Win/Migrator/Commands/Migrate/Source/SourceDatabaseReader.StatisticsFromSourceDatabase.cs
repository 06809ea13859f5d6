/*
 * Reads aggregated activity statistics from the SQL Server Compact source database as lazily
 * enumerated sequences. Each method runs one grouped query over Activity joined to
 * Global_TimeInterval, maps each result row by column position to a statistics object, and yields
 * it. Because the methods are iterators, the scope and connection open only when enumeration
 * begins. They are disposed when enumeration finishes or the enumerator is disposed. Cancellation
 * is checked before the connection opens and again before each row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		/// <summary>
		/// Rows arrive sorted by interval type, group count, timestamp and top type, so a caller
		/// sees all entries for one interval type and group count together.
		/// </summary>
		public IEnumerable<SourceDbTopStatistics> GetTopStatisticsFromSourceDatabase(CancellationToken cancellationToken)
		{
			const string sql = @"SELECT IntervalType, TopTypeCount, Timestamp, TopType, Sum(Length) FROM Activity
				INNER JOIN Global_TimeInterval ON Global_TimeInterval.Id = Activity.TimeIntervalId
				INNER JOIN Global_TimeInterval_Top ON Global_TimeInterval_Top.TimeIntervalId = Activity.TimeIntervalId
				GROUP BY Timestamp, IntervalType, TopTypeCount, TopType
				ORDER BY IntervalType, TopTypeCount, Timestamp, TopType";

			using (ScopeFactory.Start("SourceDatabaseReader.Statistics", null))
			{
				// Nothing in an iterator body runs until the first MoveNext call, so this is the
				// earliest point at which cancellation can be observed.
				cancellationToken.ThrowIfCancellationRequested();
				using (SqlCeConnection connection = OpenConnection(cancellationToken))
				{
					foreach (var array in connection.ExecuteQuery(sql))
					{
						cancellationToken.ThrowIfCancellationRequested();

						// Columns are read by index, so the select list order must match these
						// positions. Convert.ToDateTime with a null provider parses any string
						// value using the current culture.
						var statistics = new SourceDbTopStatistics
						{
							Interval = Convert.ToInt32(array[0]),
							GroupSize = Convert.ToInt32(array[1]),
							Date = Convert.ToDateTime(array[2], null),
							Top = Convert.ToInt64(array[3])
						};

						yield return statistics;
					}
				}
			}
		}

		public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroupFromSourceDatabase(CancellationToken cancellationToken)
		{
			// MAX(GroupCount) yields one group count per timestamp and interval type, and ordering
			// on it puts the smallest group counts first.
			const string sql = @"
				SELECT IntervalType, MAX(GroupCount) as GroupCount, Timestamp, Sum(Length)
				FROM Activity
				INNER JOIN Global_TimeInterval ON Global_TimeInterval.Id = Activity.TimeIntervalId
				GROUP BY Timestamp, IntervalType
				ORDER BY GroupCount ASC, IntervalType ASC, Timestamp ASC";

			using (ScopeFactory.Start("SourceDatabaseReader.StatisticsGroup", null))
			{
				cancellationToken.ThrowIfCancellationRequested();
				using (SqlCeConnection connection = OpenConnection(cancellationToken))
				{
					foreach (var array in connection.ExecuteQuery(sql))
					{
						cancellationToken.ThrowIfCancellationRequested();

						var statistics = new SourceDbGroupStatisticsGroup
						{
							Interval = Convert.ToInt32(array[0]),
							GroupSize = Convert.ToInt32(array[1]),
							Date = Convert.ToDateTime(array[2], null),
							Sum = Convert.ToInt64(array[3])
						};

						yield return statistics;
					}
				}
			}
		}

		public IEnumerable<SourceDbGroupStatistics> GetGroupStatisticsFromSourceDatabase(CancellationToken cancellationToken)
		{
			const string sql = @"SELECT IntervalType, Timestamp, SUM(Length), TagId
				FROM Activity
				INNER JOIN Global_TimeInterval ON Global_TimeInterval.Id = Activity.TimeIntervalId
				GROUP BY Timestamp, IntervalType, TagId
				ORDER BY Timestamp, IntervalType, TagId";

			using (ScopeFactory.Start("SourceDatabaseReader.Statistics", null))
			{
				cancellationToken.ThrowIfCancellationRequested();
				using (SqlCeConnection connection = OpenConnection(cancellationToken))
				{
					foreach (var array in connection.ExecuteQuery(sql))
					{
						cancellationToken.ThrowIfCancellationRequested();

						var statistics = new SourceDbGroupStatistics
						{
							Interval = Convert.ToInt32(array[0]),
							Date = Convert.ToDateTime(array[1], null)
						};

						yield return statistics;
					}
				}
			}
		}
	}
}
