/*
 * Streams the rows of four source tables (GroupStatisticsGroup, StatisticsGroup, Statistics and
 * TimeSheet) into source records for the migration. Each method is a lazy iterator. It opens its
 * own connection with SqlCeResource.Open, runs one fixed query through SqliteHelper.Execute, and
 * maps each row by column position into a new object. The methods share only ConnectionString and
 * can be called in any order. Cancellation is checked before the query runs and again before each
 * row is mapped.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsSource( CancellationToken ct )
		{
			// Because the method uses yield return, this check runs on the first MoveNext rather
			// than when the method is called, so an already-cancelled token stops the enumeration
			// before any connection is opened.
			ct.ThrowIfCancellationRequested();

			const string sql = @"
				SELECT
					GroupKey, ColorString, Name, CategoryId, StartTime, EndTime, [Level], GuiInfo
				FROM
					GroupStatisticsGroup
					ORDER BY
						GroupKey";

			// The scope, connection and reader stay open for as long as the caller keeps
			// enumerating. They are disposed when enumeration ends or the enumerator is disposed,
			// so callers should finish or dispose each sequence.
			using ( ScopeFactory.BeginScope( nameof( GetGroupStatisticsSource ), null ) )
			using ( var ds = SqlCeResource.Open( this.ConnectionString, ct ) )
				using ( var reader = SqliteHelper.Execute( ds, sql ).GetEnumerator() )
			{
				while ( reader.MoveNext() )
				{
					ct.ThrowIfCancellationRequested();

					// The indexes follow the order of the SELECT column list, so reordering or
					// inserting columns in the query means updating every index below.
					var groupKey = reader.Current[ 0 ].ToInt();
					var colorString = reader.Current[ 1 ].ToString();
					var name = reader.Current[ 2 ].ToString();
					var categoryId = reader.Current[ 3 ].ToNullableLong();
					var startTime = reader.Current[ 4 ].ToLocalDateTime();
					var endTime = reader.Current[ 5 ].ToLocalDateTime();
					// The Level column is converted with FromDbString into a GroupHierarchyLevel,
					// unlike the other columns, which use ToString or numeric and date
					// conversions.
					var level = reader.Current[ 6 ].FromDbString<GroupHierarchyLevel>();
					var guiInfo = reader.Current[ 7 ].ToString();

					yield return new SourceDbGroupStatisticsGroup
					{
						GroupKey = groupKey,
						ColorString = colorString,
						Name = name,
						CategoryId = categoryId,
						StartTime = startTime,
						EndTime = endTime,
						HierarchyLevel = level,
						GuiInfo = guiInfo,
					};
				}
			}
		}

		public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroupsSource( CancellationToken ct )
		{
			ct.ThrowIfCancellationRequested();

			// This query has no ORDER BY, so rows come back in whatever order the database returns
			// them, unlike the GroupKey-ordered group query above.
			const string sql = @"
				SELECT
					_Id, Key, TimelineResultId, GroupKey, CategoryId, StartTime, EndTime
				FROM
					[StatisticsGroup]";

			using ( ScopeFactory.BeginScope( nameof( GetStatisticsGroups ), null ) )
			using ( var ds = SqlCeResource.Open( ConnectionString, ct ) )
				using ( var reader = SqliteHelper.Execute( ds, sql ).GetEnumerator() )
			{
				while ( reader.MoveNext() )
				{
					ct.ThrowIfCancellationRequested();

					// Key and CategoryId are read as nullable values, while Id, TimelineResultId
					// and GroupKey use non-nullable conversions.
					yield return new SourceDbStatisticsGroup
					{
						Id = reader.Current[ 0 ].ToInt(),
						Key = reader.Current[ 1 ].ToNullableInt(),
						TimelineResultId = reader.Current[ 2 ].ToInt(),
						GroupKey = reader.Current[ 3 ].ToInt(),
						CategoryId = reader.Current[ 4 ].ToNullableLong(),
						StartTime = reader.Current[ 5 ].ToLocalDateTime(),
						EndTime = reader.Current[ 6 ].ToLocalDateTime()
					};
				}
			}
		}

		public IEnumerable<SourceDbStatistics> GetStatisticsSource( CancellationToken ct )
		{
			ct.ThrowIfCancellationRequested();

			const string sql = @"
				SELECT
					_Id, StatisticsGroupId, TimelineResultId, GroupKey, CategoryId, Guid, StartTime, EndTime
				FROM
					[Statistics]";

			using ( ScopeFactory.BeginScope( nameof( GetStatistics ), null ) )
			using ( var ds = SqlCeResource.Open( this.ConnectionString, ct ) )
				using ( var reader = SqliteHelper.Execute( ds, sql ).GetEnumerator() )
			{
				while ( reader.MoveNext() )
				{
					ct.ThrowIfCancellationRequested();

					// StatisticsGroupId, CategoryId and Guid are read as nullable, so a statistics
					// record can carry no parent group id and no Guid.
					yield return new SourceDbStatistics
					{
						Id = reader.Current[ 0 ].ToInt(),
						StatisticsGroupId = reader.Current[ 1 ].ToNullableInt(),
						TimelineResultId = reader.Current[ 2 ].ToInt(),
						GroupKey = reader.Current[ 3 ].ToInt(),
						CategoryId = reader.Current[ 4 ].ToNullableLong(),
						Guid = reader.Current[ 5 ].ToGuidNullable(),
						StartTime = reader.Current[ 6 ].ToLocalDateTime(),
						EndTime = reader.Current[ 7 ].ToLocalDateTime()
					};
				}
			}
		}

		public IEnumerable<SourceTimeSheet> GetTimeSheets( CancellationToken ct )
		{
			ct.ThrowIfCancellationRequested();

			const string sql = @"
				SELECT
					TimeSheetId, Key, ClientId, CategoryId, Name, Date
				FROM
					[TimeSheet]";

			using ( ScopeFactory.BeginScope( nameof( GetTimeSheets ), null ) )
			using ( var ds = SqlCeResource.Open( this.ConnectionString, ct ) )
				using ( var reader = SqliteHelper.Execute( ds, sql ).GetEnumerator() )
			{
				while ( reader.MoveNext() )
				{
					ct.ThrowIfCancellationRequested();

					// ClientId goes through the non-nullable ToLong, while CategoryId stays
					// nullable. Date uses the same ToLocalDateTime conversion as the statistics
					// start and end times.
					yield return new SourceTimeSheet
					{
						TimeSheetId = reader.Current[ 0 ].ToInt(),
						Key = reader.Current[ 1 ].ToNullableInt(),
						ClientId = reader.Current[ 2 ].ToLong(),
						CategoryId = reader.Current[ 3 ].ToNullableLong(),
						Name = reader.Current[ 4 ].ToString(),
						Date = reader.Current[ 5 ].ToLocalDateTime()
					};
				}
			}
		}
	}
}
