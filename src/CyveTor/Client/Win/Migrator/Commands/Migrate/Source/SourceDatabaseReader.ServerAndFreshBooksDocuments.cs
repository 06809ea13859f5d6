/*
 * Streams rows from the SQL CE table named by _pluginName and turns each row into a source object
 * for migration. Each of the three readers is an iterator: its scope, cancellation check and
 * connection run only once enumeration starts, and the connection stays open until enumeration
 * ends or is abandoned. Server and FreshBooks documents come from a JSON column, with key columns
 * copied onto each deserialized document.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using SourceTimelineShare = CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server.SourceTimelineShare;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		public IEnumerable<Server.SourceServerDocument> ReadSourceServerDocumentsAsync(CancellationToken cancellationToken)
		{
			using var scope = ScopeFactory.Create(nameof(ReadSourceServerDocumentsAsync), null);
			// Cancellation is checked only here, before connecting, and not again between rows.
			cancellationToken.ThrowIfCancellationRequested();
			using var connection = SqlCeDatabaseConnectionProvider.ConnectSqlCe(this, cancellationToken);
			var query = $"SELECT [Document], [Revision] FROM [{_pluginName}]";

			foreach (var row in connection.ReadRows(query))
			{
				var sourceDocument = JsonConvert.DeserializeObject<Server.SourceServerDocument>(row[0].ToString(), JsonSettingsProvider.GetSettings());
				// The Revision column overrides any revision carried in the JSON; a JSON literal
				// null would throw here.
				sourceDocument!.Revision = Convert.ToInt32(row[1]);
				yield return sourceDocument;
			}
		}

		public IEnumerable<Server.SourceTimelineShare> ReadSourceTimelineSharesAsync(CancellationToken cancellationToken)
		{
			using var scope = ScopeFactory.Create(nameof(ReadSourceTimelineSharesAsync), null);
			cancellationToken.ThrowIfCancellationRequested();
			using var connection = SqlCeDatabaseConnectionProvider.ConnectSqlCe(this, cancellationToken);
			var query = $"SELECT [Id], [Revision], [ServerId], [Type], [ExpirationTime], [ApiFunction] FROM [{_pluginName}]";
			foreach (var row in connection.ReadRows(query))
			{
				// Shares are built straight from columns, with no JSON involved.
				yield return new SourceTimelineShare
				{
					Id = Convert.ToInt32(row[0]),
					Revision = Convert.ToInt32(row[1]),
					ServerId = Convert.ToInt32(row[2]),
					Type = Convert.ToString(row[3]),
					ApiFunction = Convert.ToString(row[5])
				};
			}
		}

		public IEnumerable<Plugins.FreshBooks.SourceFreshBooksDailyTimeEntryPerProjectDocument> ReadSourceFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
		{
			using var scope = ScopeFactory.Create(nameof(ReadSourceFreshBooksDailyTimeEntryPerProjectDocuments), null);
			cancellationToken.ThrowIfCancellationRequested();
			using var connection = SqlCeDatabaseConnectionProvider.ConnectSqlCe(this, cancellationToken);
			var query = $@"SELECT [Document], [Date], [ProjectId] FROM [{_pluginName}]";

			foreach (var row in connection.ReadRows(query))
			{
				var sourceDocument = JsonConvert.DeserializeObject<Plugins.FreshBooks.SourceFreshBooksDailyTimeEntryPerProjectDocument>(Convert.ToString(row[0]), JsonSettingsProvider.GetSettings());
				// Date and ProjectId are taken from their own columns, so they replace any values
				// in the JSON.
				sourceDocument!.Date = Convert.ToString(row[1]);
				sourceDocument.ProjectId = Convert.ToString(row[2]);
				yield return sourceDocument;
			}
		}
	}
}
