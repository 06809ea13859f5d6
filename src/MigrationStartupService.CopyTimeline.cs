/*
 * Copies one source timeline into a destination timeline's change log inside the caller's
 * transaction. Changes come from three stages in order: base changes, then folder changes, then
 * source activities read in batches and merged into changes. Each change goes to a shared
 * MigrationRun through its HandleChange callback. Along the way the code tracks the first and last
 * sequence and a maximum sort key, which later set the destination change log's range. Pending
 * changes are flushed in the background between batches and written in one final pass, after which
 * the change log and a sequence value are updated.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// Returns null when sourceItemCount is zero. Otherwise it returns the updated change log and
	/// the entity keys collected by the run. activityIdMap comes from the caller and is only passed
	/// on to the merge step.
	/// </summary>
	private async Task<global::System.Tuple<ChangeLog, EntityKeyItem[]>> CopySourceTimelineInternal( global::Shared.Storage.Timelines.Timeline destinationTimeline, IDatabaseTransaction databaseTransaction, CancellationToken cancellationToken, int sourceItemCount, int totalSourceItemCount, SourceTimeline sourceTimeline, Dictionary<int, int> activityIdMap )
	{
		MigrationContext context = new MigrationContext();
		context.Timeline = destinationTimeline;
		context.Owner = this;
		context.Transaction = databaseTransaction;
		context.CancellationToken = cancellationToken;
		using ( ScopeFactory.Create( StringResolver.LookupString( 7399 ), null ) )
		{
			MigrationRun run = new MigrationRun();
			run.Context = context;
			MigrationLog.Write( StringResolver.LookupString( 7390 ), MessageFormatter2.Format( IdentifierFormatter.Format( TimelineKeys.GetKey( destinationTimeline ) ) ) );
			// The empty case returns after logging but before the change log is fetched, so
			// nothing is written for an empty source.
			if ( sourceItemCount == 0 )
			{
				return null;
			}
			// This timeline's share of the progress scale is proportional to its item count.
			// Multiplying before dividing keeps integer precision: 50 of 200 items gets a quarter
			// of the scaled value.
			run.Progress = this.progressReport.GetReporter( sourceItemCount, StateCodes.GetScale( 3 ) * sourceItemCount / totalSourceItemCount );
			run.ChangeLog = await this.targetCoreDatabase.GetChangeLogAsync( databaseTransaction, TimelineChangeLogKeys.GetKey( destinationTimeline ), cancellationToken ).ConfigureAwait( false );
			// These maps and indexes are passed to the loading, collecting and merging steps
			// below, so all three stages share the same id and name lookups.
			Dictionary<int, int> folderIdMap = new Dictionary<int, int>();
			Dictionary<int, int> groupIdMap = new Dictionary<int, int>();
			Dictionary<int, int> groupListIdMap = new Dictionary<int, int>();
			Dictionary<int, string> namesById = new Dictionary<int, string>();
			run.PendingChanges = PendingCounter.Create();
			Dictionary<string, int> groupIdsByKey = NameIndexBuilder.Create( ComparerProvider.GetComparer() );
			Dictionary<string, int> groupListIdsByKey = new Dictionary<string, int>();
			run.ChangeCount = 0;
			run.ProcessedCount = 0;
			run.EntityKeys = EntityCatalog.Create();
			Action<Change> changeCallback = run.HandleChange;
			Change[] baseChanges = ChangeLogLoader.Load( this, SourceResolver.GetSchemaName( sourceTimeline ), TimelineKeys.GetKey( destinationTimeline ), folderIdMap, groupIdMap, namesById, groupIdsByKey, cancellationToken );

			// firstSequence and lastSequence come from the first and last base changes; both stay
			// null when there are none.
			Change change = baseChanges.FirstOrDefault();
			RandomSequence firstSequence;
			if ( change == null )
			{
				firstSequence = null;
			}
			else
			{
				firstSequence = SequenceFactory.FromChange( change );
			}
			change = baseChanges.LastOrDefault();
			RandomSequence lastSequence;
			if ( change == null )
			{
				lastSequence = null;
			}
			else
			{
				lastSequence = SequenceFactory.FromChange( change );
			}
			int maxSortKey;
			if ( baseChanges.Any() )
			{
				maxSortKey = baseChanges.Max( ChangeLogSelectors.Instance.ChangeSortKey );
			}
			else
			{
				// With no base changes, the sort key starts at 0.
				maxSortKey = 0;
			}
			EnumerableHelper.Each<Change>( baseChanges, changeCallback );

			// Folder collection receives the base stage's last sequence and maximum sort key.
			Change[] folderChanges = ChangeCollector.Collect( this, SourceResolver.GetSchemaName( sourceTimeline ), SourceActivityReader.GetId( sourceTimeline ), folderIdMap, lastSequence, maxSortKey, cancellationToken );
			// A first sequence is taken from folder changes only when the base stage produced
			// none.
			if ( firstSequence == null )
			{
				Change firstFolderChange = folderChanges.FirstOrDefault();
				if ( firstFolderChange != null )
				{
					firstSequence = SequenceFactory.FromChange( firstFolderChange );
				}
			}
			Change lastFolderChange = folderChanges.LastOrDefault();
			RandomSequence lastFolderSequence;
			if ( lastFolderChange == null )
			{
				lastFolderSequence = null;
			}
			else
			{
				lastFolderSequence = SequenceFactory.FromChange( lastFolderChange );
			}
			// lastSequence moves to the last folder change only when there is one; otherwise it
			// keeps the base value.
			lastSequence = lastFolderSequence ?? lastSequence;
			if ( folderChanges.Any() )
			{
				maxSortKey = folderChanges.Max( ChangeLogSelectors.Instance.ChangeSortKey );
			}
			EnumerableHelper.Each<Change>( folderChanges, changeCallback );

			// This scope covers the wait for each batch from the reader. It is closed when a batch
			// arrives and reopened after the batch is handled. The finally block closes whichever
			// one is still open when the loop ends or throws.
			IDisposable logBatch = ScopeFactory.Create( StringResolver.LookupString( 7367 ), null );
			Task pendingTask = null;
			try
			{
				foreach ( SourceActivity[] bulk in EnumerableHelper.Batch<SourceActivity>( ActivitySource.Read( this.sourceDatabaseReader, SourceActivityReader.GetId( sourceTimeline ), cancellationToken ), StateCodes.Get( 17 ) ) )
				{
					logBatch.Dispose();
					logBatch = null;
					using ( ScopeFactory.Create( StringResolver.LookupString( 7221 ), null ) )
					{
						Change[] mergedChanges = ChangeMerger.Merge( this, SourceResolver.GetSchemaName( sourceTimeline ), TimelineKeys.GetKey( destinationTimeline ), bulk, folderIdMap, groupIdMap, groupListIdMap, namesById, groupIdsByKey, groupListIdsByKey, activityIdMap, lastSequence, maxSortKey, cancellationToken );
						// A batch whose activities were all skipped yields no changes and keeps the range.
						if ( mergedChanges.Any() )
						{
							// The first sequence is set only once, by the earliest stage that
							// produced a change. The last sequence and sort key follow the latest
							// non-empty batch.
							firstSequence = firstSequence ?? SequenceFactory.FromChange( mergedChanges.First() );
							lastSequence = SequenceFactory.FromChange( mergedChanges.Last() );
							maxSortKey = mergedChanges.Max( ChangeLogSelectors.Instance.ChangeSortKey );
						}
						EnumerableHelper.Each<Change>( mergedChanges, changeCallback );
					}
					using ( ScopeFactory.Create( StringResolver.LookupString( 7227 ), null ) )
					{
						// Awaiting the previous flush before starting a new one means only one
						// FlushPendingAsync runs at a time, while the next batch is still read in
						// parallel with it.
						if ( pendingTask != null )
						{
							await pendingTask.ConfigureAwait( false );
						}
					}
					pendingTask = BackgroundRunner.Run( run.FlushPendingAsync, cancellationToken );
					logBatch = ScopeFactory.Create( StringResolver.LookupString( 7367 ), null );
				}
			}
			finally
			{
				if ( logBatch != null )
				{
					logBatch.Dispose();
				}
			}

			// The last background flush must finish before the final write reads
			// run.PendingChanges.
			using ( ScopeFactory.Create( StringResolver.LookupString( 7227 ), null ) )
			{
				if ( pendingTask != null )
				{
					await pendingTask.ConfigureAwait( false );
				}
			}

			using ( ScopeFactory.Create( StringResolver.LookupString( 7410 ), null ) )
			{
				// One part of the returned pair replaces the run's change count, which the
				// sequence update below uses.
				global::System.Tuple<int, int> counts = await PendingChangeWriter.WriteAsync( this, databaseTransaction, run.PendingChanges, run.ChangeCount, ChangeLogKeys.GetKey( run.ChangeLog ), KeyFormatter.Format( ChangeLogExtractor.GetChangeLog( run.ChangeLog ) ), true, cancellationToken ).ConfigureAwait( false );
				run.ChangeCount = PairSelector.Select( counts );
			}
			// Reports all of this timeline's items as done.
			run.Progress( sourceItemCount );

			// The range is updated only when at least one stage produced a change, since
			// firstSequence stays null otherwise.
			if ( firstSequence != null )
			{
				SqlChangeLog sqlChangeLog = SqlChangeLogWriter.Create( MaxSequenceCalculator.Apply( ChangeLogJoiner.Join( ChangeLogExtractor.GetChangeLog( run.ChangeLog ), firstSequence, lastSequence, null ), maxSortKey ), ChangeLogKeys.GetKey( run.ChangeLog ) );
				run.ChangeLog = await this.targetCoreDatabase.UpdateChangeLogAsync( databaseTransaction, sqlChangeLog, cancellationToken ).ConfigureAwait( false );
			}

			// The sequence is set only for a positive change count.
			if ( run.ChangeCount > 0 )
			{
				await this.targetCoreDatabase.SetSequenceAsync( databaseTransaction, MessageFormatter.Concat( StringResolver.LookupString( 7188 ), KeyFormatter.Format( ChangeLogExtractor.GetChangeLog( run.ChangeLog ) ), StringResolver.LookupString( 7174 ) ), run.ChangeCount, cancellationToken ).ConfigureAwait( false );
			}
			return global::System.Tuple.Create<ChangeLog, EntityKeyItem[]>( ChangeLogExtractor.GetChangeLog( run.ChangeLog ), EntityKeyBuilder.Build( run.EntityKeys ) );
		}
	}
}
