/*
 * Provides a fake ADO.NET connection that is also its own connection factory, so code under test
 * receives it and creates commands from it. Each command records its text and parameters into the
 * connection's shared Commands list and returns canned results. Transactions do nothing. Close
 * leaves the connection open, so the same object keeps serving later handlers.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;

namespace DMSPersistence.Tests
{
    /// <summary>
    /// A statement as it was run, with its parameters by name.
    /// </summary>
    internal sealed class RecordedCommand
    {
        public string CommandText { get; set; }

        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A connection that runs nothing: it records each statement with its parameters, answers
    /// every statement with one affected row, every scalar with 1 and every query with no rows.
    /// </summary>
    internal sealed class RecordingConnection : DbConnection, IDbConnectionFactory
    {
        /// <summary>
        /// Starts out Open, and Close never changes it, so State always reports Open.
        /// </summary>
        private ConnectionState m_state = ConnectionState.Open;

        public List<RecordedCommand> Commands { get; } = new List<RecordedCommand>();

        /// <summary>
        /// The result of every ExecuteNonQuery; tests set it to 0 to make statements appear to
        /// affect nothing.
        /// </summary>
        public int AffectedRows { get; set; } = 1;

        /// <summary>
        /// Returns itself, so every handler built on this factory records into the same list.
        /// </summary>
        public IDbConnection GetConnection() => this;

        public string GetConnectionString() => string.Empty;

        public override string ConnectionString { get; set; } = string.Empty;

        public override string Database => string.Empty;

        public override string DataSource => string.Empty;

        public override string ServerVersion => string.Empty;

        public override ConnectionState State => m_state;

        public override void ChangeDatabase(string databaseName)
        {
        }

        public override void Open() => m_state = ConnectionState.Open;

        /// <summary>
        /// The handlers dispose their connection; it stays usable for the next one.
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Commit and Rollback do nothing, so recorded statements stay in the list either way.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new RecordingTransaction(this);

        protected override DbCommand CreateDbCommand() => new RecordingCommand(this);

        private sealed class RecordingTransaction : DbTransaction
        {
            private readonly RecordingConnection m_connection;

            public RecordingTransaction(RecordingConnection connection)
            {
                m_connection = connection;
            }

            public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;

            protected override DbConnection DbConnection => m_connection;

            public override void Commit()
            {
            }

            public override void Rollback()
            {
            }
        }

        private sealed class RecordingCommand : DbCommand
        {
            private readonly RecordingConnection m_connection;
            /// <summary>
            /// Used only for its SqlParameterCollection; this command itself is never executed.
            /// </summary>
            private readonly SqlCommand m_parameters = new SqlCommand();

            public RecordingCommand(RecordingConnection connection)
            {
                m_connection = connection;
            }

            public override string CommandText { get; set; }

            public override int CommandTimeout { get; set; }

            public override CommandType CommandType { get; set; }

            public override bool DesignTimeVisible { get; set; }

            public override UpdateRowSource UpdatedRowSource { get; set; }

            /// <summary>
            /// The setter is ignored, so a command always reports the connection that created it.
            /// </summary>
            protected override DbConnection DbConnection { get => m_connection; set { } }

            protected override DbParameterCollection DbParameterCollection => m_parameters.Parameters;

            protected override DbTransaction DbTransaction { get; set; }

            public override void Cancel()
            {
            }

            private void Record()
            {
                var recorded = new RecordedCommand { CommandText = CommandText };
                foreach (DbParameter parameter in Parameters)
                {
                    // The '@' is stripped so that tests can look up "MsgId" however the code named
                    // it; a repeated name keeps the later value.
                    recorded.Parameters[parameter.ParameterName.TrimStart('@')] = parameter.Value;
                }

                m_connection.Commands.Add(recorded);
            }

            public override int ExecuteNonQuery()
            {
                Record();
                return m_connection.AffectedRows;
            }

            public override object ExecuteScalar()
            {
                Record();
                // Every scalar returns 1, which callers read as the id of the inserted row.
                return 1;
            }

            public override void Prepare()
            {
            }

            /// <summary>
            /// SqlParameter is needed because SqlParameterCollection rejects any other parameter
            /// type.
            /// </summary>
            protected override DbParameter CreateDbParameter() => new SqlParameter();

            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            {
                Record();
                // A table with no columns or rows, so the reader yields nothing.
                return new DataTable().CreateDataReader();
            }
        }
    }
}
