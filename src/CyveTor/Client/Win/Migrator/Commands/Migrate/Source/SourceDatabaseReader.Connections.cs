/*
 * Supplies the connection and row plumbing of SourceDatabaseReader. Every query helper opens its
 * own connection through OpenConnection and disposes it when its rows are fully enumerated or the
 * enumerator is disposed. It also holds the state fields and interface members of two hand-written
 * enumerators. The instance field _pluginName carries the plugin table name from
 * GetSourcePluginState to the plugin state readers, so it has to be set before those readers run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Chooses whether ExecuteQuery switches on reading of uncommitted changes before it runs
        /// its query.
        /// </summary>
        private enum TransactionLevel
        {
            ReadCommitted,
            ReadUncommitted
        }

        internal string ConnectionString => connectionString;

        /// <summary>
        /// The table a plugin keeps its state in; set before a plugin state reader runs.
        /// </summary>
        private string _pluginName;

        /// <summary>
        /// Both this method and the next one simply open a connection through OpenConnection, with
        /// no extra setup.
        /// </summary>
        private SqlCeConnection OpenDatabase(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        private SqlCeConnection CreateDatabaseConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        /// <summary>
        /// Rows on a connection of their own, NULL read as DBNull.
        /// </summary>
        private IEnumerable<object[]> OpenReadonly(string sql, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);
            foreach (var row in connection.GetRowData(sql))
                yield return row;
        }

        /// <summary>
        /// Rows inside a scope of the given name, NULL read as DBNull; ReadUncommitted lets the
        /// query read uncommitted changes.
        /// </summary>
        private IEnumerable<object[]> ExecuteQuery(string name, string sql, TransactionLevel level, CancellationToken cancellationToken)
        {
            using var scope = ScopeFactory.Create(name, null);
            using var connection = OpenConnection(cancellationToken);
            if (level == TransactionLevel.ReadUncommitted)
                connection.ExecuteScalar<int?>("PRAGMA read_uncommitted = 1");

            foreach (var row in connection.ExecuteRows(sql))
                yield return row;
        }

        internal sealed partial class TimeSheetEnumerator
        {
            /// <summary>
            /// Holds the enumerator's progress as an integer code; see the negative codes set by
            /// the disposal steps below.
            /// </summary>
            private int state;
            private SourceTimeSheet current;
            /// <summary>
            /// Captured at construction so that a later GetEnumerator call can tell whether it runs
            /// on the thread that created the object.
            /// </summary>
            private int initialThreadId;
            public SourceDatabaseReader Owner;
            private CancellationToken callerToken;
            /// <summary>
            /// The public CallerToken is set by whoever creates the enumerable. The private
            /// callerToken is the copy an enumerator actually uses once GetEnumerator hands it out.
            /// </summary>
            public CancellationToken CallerToken;
            private IDisposable command;
            private SqlCeConnection connection;
            private IEnumerator<object[]> rowEnumerator;

            public TimeSheetEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }
        }

        internal sealed partial class TagSourceDocumentEnumerator
        {
            /// <summary>
            /// Records state -3 before disposing, so the state shows that the connection cleanup
            /// step has been reached.
            /// </summary>
            private void DisposeConnection()
            {
                state = -3;
                if (connection != null)
                    connection.Dispose();
            }

            /// <summary>
            /// Records state -4 for the row cleanup step. A null rows is skipped, so calling this
            /// before any rows exist does no harm.
            /// </summary>
            private void DisposeRows()
            {
                state = -4;
                if (rows != null)
                    rows.Dispose();
            }

            SourceTagSourceInstanceDocument IEnumerator<SourceTagSourceInstanceDocument>.Current => current;

            object System.Collections.IEnumerator.Current => current;

            /// <summary>
            /// Restarting is not supported; enumerate again by calling GetEnumerator.
            /// </summary>
            void System.Collections.IEnumerator.Reset() => throw new NotSupportedException();

            IEnumerator<SourceTagSourceInstanceDocument> IEnumerable<SourceTagSourceInstanceDocument>.GetEnumerator()
            {
                TagSourceDocumentEnumerator enumerator;
                // The object reuses itself only on its first enumeration (state -2) and on its
                // creating thread. Any other call gets a fresh enumerator in state 0 with the same
                // Owner, so parallel or repeated enumerations don't share a cursor.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new TagSourceDocumentEnumerator(0);
                    enumerator.Owner = Owner;
                }
                enumerator.callerToken = CallerToken;
                return enumerator;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => ((IEnumerable<SourceTagSourceInstanceDocument>)this).GetEnumerator();
        }
    }
}
