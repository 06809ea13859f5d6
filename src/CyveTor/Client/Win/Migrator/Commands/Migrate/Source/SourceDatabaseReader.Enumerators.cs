/*
 * Streams migration source records out of a SQL Server Compact database, one object per query row,
 * with three hand-written single-pass iterators for time sheets, tag shortcuts and tag source
 * documents. Each iterator keeps an integer state that records how far setup has got. The first
 * MoveNext checks the caller's cancellation token, creates a disposable through
 * ScopeFactory.Create, opens a connection through Owner.OpenConnection, runs a looked-up query and
 * keeps the row enumerator. Each later call deserializes the JSON in column 0 of the next row.
 * Dispose, an exception, or running out of rows releases the row enumerator, the connection and
 * the scope disposable, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		internal sealed partial class TimeSheetEnumerator : IEnumerable<SourceTimeSheet>, IEnumerable, IEnumerator<SourceTimeSheet>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Releases only what the current state says was acquired. At -3 only the scope
			/// disposable exists, at -4 the connection is also open, and at -5 or 1 the row
			/// enumerator is open as well. Any other state returns at once, so calling Dispose
			/// twice or after the rows run out does nothing.
			/// </summary>
			void IDisposable.Dispose()
			{
				int currentState = state;
				if (currentState != -3 && currentState != -4 && currentState != -5 && currentState != 1)
					return;
				try
				{
					// The nested finally blocks make sure the outer objects are still released
					// when disposing an inner one throws.
					if (currentState == -4 || currentState == -5 || currentState == 1)
					{
						try
						{
							if (currentState == -5 || currentState == 1)
							{
								DisposeRows();
							}
						}
						finally
						{
							DisposeConnection();
						}
					}
				}
				finally
				{
					DisposeResource();
				}
			}

			/// <summary>
			/// The `handled` flag is still false only when an exception escapes. The finally block
			/// then calls Dispose, and Dispose uses the state reached so far to free exactly what
			/// was opened. For example, if OpenConnection throws while the state is -3, only the
			/// scope disposable is released.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				bool handled = false;
				try
				{
					switch (state)
					{
						// State 0 is the first call. The state is set to -1 first, so a
						// cancellation thrown here leaves nothing to dispose.
						case 0:
							state = -1;
							callerToken.ThrowIfCancellationRequested();
							command = ScopeFactory.Create(StringResolver.LookupString(3353), null);
							// Each state is stored right after its object is created, so Dispose
							// never touches a field that was not assigned.
							state = -3;
							connection = Owner.OpenConnection(callerToken);
							state = -4;
							string sql = StringResolver.LookupString(3446);
							rowEnumerator = connection.Query(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
							state = -5;
							break;
						// After a row was yielded (state 1), the state goes back to -5. A failure
						// while reading the next row then releases all three objects.
						case 1:
							state = -5;
							break;
						// States -1 and -2, and any other value, mean the iterator has finished,
						// been disposed or never been started, so it returns false with no side
						// effects.
						default:
							handled = true;
							return false;
					}

					if (rowEnumerator.MoveNext())
					{
						object[] row = rowEnumerator.Current;
						// The JSON in column 0 is read with the shared serializer settings. A
						// parse exception passes through the finally block, which releases
						// everything.
						current = JsonConvert.DeserializeObject<SourceTimeSheet>(Convert.ToString(row[0], null), JsonSettingsProvider.GetSettings());
						state = 1;
						handled = true;
						return true;
					}

					// With no rows left, resources are released from the inside out. Each helper
					// lowers the state, and the last one leaves it at -1, so later MoveNext or
					// Dispose calls do nothing.
					DisposeRows();
					rowEnumerator = null;
					DisposeConnection();
					connection = null;
					DisposeResource();
					command = null;
					handled = true;
					return false;
				}
				finally
				{
					if (!handled)
						((IDisposable)this).Dispose();
				}
			}

			/// <summary>
			/// These helpers set the state before they dispose anything. If a disposal throws,
			/// Dispose will not try to release that level again.
			/// </summary>
			private void DisposeResource()
			{
				state = -1;
				if (command != null)
					command.Dispose();
			}

			private void DisposeConnection()
			{
				state = -3;
				if (connection != null)
					connection.Dispose();
			}

			private void DisposeRows()
			{
				state = -4;
				if (rowEnumerator != null)
					rowEnumerator.Dispose();
			}

			/// <summary>
			/// Returns the last deserialized row. Before the first successful MoveNext this is the
			/// field's default value.
			/// </summary>
			SourceTimeSheet IEnumerator<SourceTimeSheet>.Current
			{
				get { return current; }
			}

			/// <summary>
			/// Only one pass is allowed. To read the rows again, call GetEnumerator; once this
			/// instance has moved past -2, that returns a new one.
			/// </summary>
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				get { return current; }
			}

			IEnumerator<SourceTimeSheet> IEnumerable<SourceTimeSheet>.GetEnumerator()
			{
				TimeSheetEnumerator enumerator;
				// The instance is reused as its own enumerator only if it is still in the -2 state
				// and on the thread that constructed it. Otherwise a new instance starts at state
				// 0, so concurrent or repeated enumerations do not share cursor state.
				if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
				{
					state = 0;
					enumerator = this;
				}
				else
				{
					enumerator = new TimeSheetEnumerator(0);
					enumerator.Owner = Owner;
				}
				// The public CallerToken set by the creator is copied into the private token that
				// MoveNext checks.
				enumerator.callerToken = CallerToken;
				return enumerator;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<SourceTimeSheet>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Follows the same state protocol as the time sheet iterator, but yields tag shortcuts
		/// from a different looked-up query.
		/// </summary>
		internal sealed class TagShortcutEnumerator : IEnumerable<SourceTagShortcut>, IEnumerable, IEnumerator<SourceTagShortcut>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Uses the same states: -2 not yet enumerated, 0 ready, -1 finished, -3/-4/-5 scope,
			/// connection and rows acquired, 1 a row was yielded.
			/// </summary>
			private int state;
			private SourceTagShortcut current;
			private int initialThreadId;
			public SourceDatabaseReader Owner;
			private CancellationToken callerToken;
			public CancellationToken CallerToken;
			private IDisposable resource;
			private SqlCeConnection connection;
			private IEnumerator<object[]> rows;

			/// <summary>
			/// Records the creating thread so that GetEnumerator can tell whether this instance may
			/// be reused.
			/// </summary>
			public TagShortcutEnumerator(int state)
			{
				this.state = state;
				initialThreadId = Environment.CurrentManagedThreadId;
			}

			void IDisposable.Dispose()
			{
				int currentState = state;
				if (currentState != -3 && currentState != -4 && currentState != -5 && currentState != 1)
					return;
				try
				{
					if (currentState == -4 || currentState == -5 || currentState == 1)
					{
						try
						{
							if (currentState == -5 || currentState == 1)
							{
								DisposeRows();
							}
						}
						finally
						{
							DisposeConnection();
						}
					}
				}
				finally
				{
					DisposeResource();
				}
			}

			bool IEnumerator.MoveNext()
			{
				bool handled = false;
				try
				{
					switch (state)
					{
						case 0:
							state = -1;
							callerToken.ThrowIfCancellationRequested();
							resource = ScopeFactory.Create(StringResolver.LookupString(692), null);
							state = -3;
							connection = Owner.OpenConnection(callerToken);
							state = -4;
							string sql = StringResolver.LookupString(675);
							rows = connection.Query(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
							state = -5;
							break;
						case 1:
							state = -5;
							break;
						default:
							handled = true;
							return false;
					}

					// Each row is deserialized on its own. A row that fails to parse ends the
					// enumeration and releases the connection.
					if (rows.MoveNext())
					{
						object[] row = rows.Current;
						current = JsonConvert.DeserializeObject<SourceTagShortcut>(Convert.ToString(row[0], null), JsonSettingsProvider.GetSettings());
						state = 1;
						handled = true;
						return true;
					}

					DisposeRows();
					rows = null;
					DisposeConnection();
					connection = null;
					DisposeResource();
					resource = null;
					handled = true;
					return false;
				}
				finally
				{
					if (!handled)
						((IDisposable)this).Dispose();
				}
			}

			private void DisposeResource()
			{
				state = -1;
				if (resource != null)
					resource.Dispose();
			}

			private void DisposeConnection()
			{
				state = -3;
				if (connection != null)
					connection.Dispose();
			}

			private void DisposeRows()
			{
				state = -4;
				if (rows != null)
					rows.Dispose();
			}

			SourceTagShortcut IEnumerator<SourceTagShortcut>.Current
			{
				get { return current; }
			}

			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				get { return current; }
			}

			/// <summary>
			/// Applies the same reuse rule based on state -2 and the creating thread, and otherwise
			/// copies Owner and the token into a fresh instance.
			/// </summary>
			IEnumerator<SourceTagShortcut> IEnumerable<SourceTagShortcut>.GetEnumerator()
			{
				TagShortcutEnumerator enumerator;
				if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
				{
					state = 0;
					enumerator = this;
				}
				else
				{
					enumerator = new TagShortcutEnumerator(0);
					enumerator.Owner = Owner;
				}
				enumerator.callerToken = CallerToken;
				return enumerator;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<SourceTagShortcut>)this).GetEnumerator();
			}
		}

		internal sealed partial class TagSourceDocumentEnumerator : IEnumerable<SourceTagSourceInstanceDocument>, IEnumerable, IEnumerator<SourceTagSourceInstanceDocument>, IDisposable, IEnumerator
		{
			private int state;
			private SourceTagSourceInstanceDocument current;
			private int initialThreadId;
			public SourceDatabaseReader Owner;
			private CancellationToken callerToken;
			public CancellationToken CallerToken;
			private IDisposable resource;
			private SqlCeConnection connection;
			private IEnumerator<object[]> rows;

			public TagSourceDocumentEnumerator(int state)
			{
				this.state = state;
				initialThreadId = Environment.CurrentManagedThreadId;
			}

			/// <summary>
			/// Unwinds in the same order as the other iterators: rows, then connection, then scope
			/// disposable.
			/// </summary>
			void IDisposable.Dispose()
			{
				int currentState = state;
				if (currentState != -3 && currentState != -4 && currentState != -5 && currentState != 1)
					return;
				try
				{
					if (currentState == -4 || currentState == -5 || currentState == 1)
					{
						try
						{
							if (currentState == -5 || currentState == 1)
							{
								DisposeRows();
							}
						}
						finally
						{
							DisposeConnection();
						}
					}
				}
				finally
				{
					DisposeResource();
				}
			}

			bool IEnumerator.MoveNext()
			{
				bool handled = false;
				try
				{
					switch (state)
					{
						case 0:
							state = -1;
							callerToken.ThrowIfCancellationRequested();
							resource = ScopeFactory.Create(StringResolver.LookupString(739), null);
							state = -3;
							connection = Owner.OpenConnection(callerToken);
							state = -4;
							string sql = StringResolver.LookupString(711);
							rows = connection.Query(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
							state = -5;
							break;
						case 1:
							state = -5;
							break;
						default:
							handled = true;
							return false;
					}

					if (rows.MoveNext())
					{
						object[] row = rows.Current;
						SourceTagSourceInstanceDocument document = JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(Convert.ToString(row[0], null), JsonSettingsProvider.GetSettings());
						// The Id in column 1 overwrites any Id read from the JSON. Convert.ToInt32
						// throws if the value cannot be converted, and the finally block then
						// releases all resources.
						document.Id = Convert.ToInt32(row[1]);
						current = document;
						state = 1;
						handled = true;
						return true;
					}

					DisposeRows();
					rows = null;
					DisposeConnection();
					connection = null;
					DisposeResource();
					resource = null;
					handled = true;
					return false;
				}
				finally
				{
					if (!handled)
						((IDisposable)this).Dispose();
				}
			}

			/// <summary>
			/// This is the last release step. It leaves the state at -1, which is the terminal
			/// state that MoveNext treats as finished.
			/// </summary>
			private void DisposeResource()
			{
				state = -1;
				if (resource != null)
					resource.Dispose();
			}
		}
	}
}
