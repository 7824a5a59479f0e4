/*
 * Serves the message history report: GetList(MsgHistReportFilter) builds a paged SQL query from
 * the filter, runs it with a SqlCommand, and rebuilds each MessageLog from the joined rows,
 * collecting its page image ids. Every other data method inherited from DbHandler throws
 * NotSupportedException. BuildGetListSqlString writes the guid list and the paging into the SQL
 * text, while the date range and the optional message search are passed as SQL parameters set in
 * GetList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Dapper;
using DapperExtensions;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Common.Reports;
using Lantedor.ITS.DMS.Persistence.Models;
using Common.Logging;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    /// <summary>
    /// CRUD handle for loging messages
    /// </summary>
    public class MessageLogHandler : DbHandler<MessageLog>
    {
        /// <summary>
        /// Shared by all instances and used only for the debug trace of the built SQL.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MessageLogHandler));

        /// <summary>
        /// Initialize the handler
        /// </summary>
        /// <param name="factory">DB connection factory to be used</param>
        public MessageLogHandler(IDbConnectionFactory factory)
            : base (factory)
        {
        }

        /// <summary>
        /// N/A.  DmsMessageLog records are added in bulk by 
        /// MessageLogDataManager.MessageLogPartnerReceived
        /// </summary>
        /// <param name="model">N/A</param>
        /// <returns>N/A event</returns>
        public override int Insert(MessageLog model) { throw new NotSupportedException(); }

        /// <summary>
        /// N/A
        /// </summary>
        /// <param name="model">N/A</param>
        /// <returns>N/A</returns>
        public override bool Update(MessageLog model) { throw new NotSupportedException(); }

        /// <summary>
        /// N/A
        /// </summary>
        /// <param name="models">N/A</param>
        /// <returns>N/A</returns>
        public override bool Update(IEnumerable<MessageLog> models)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// N/A
        /// </summary>
        /// <param name="models">N/A</param>
        /// <param name="guid">N/A</param>
        /// <returns>N/A</returns>
        public override bool Update(IList<MessageLog> models, Guid guid) { throw new NotSupportedException(); }

        /// <summary>
        /// N/A
        /// </summary>
        /// <returns>N/A</returns>
        public override IList<MessageLog> GetList() { throw new NotSupportedException(); }

        /// <summary>
        /// N/A
        /// </summary>
        /// <returns>N/A</returns>
        public override IList<MessageLog> GetList(Guid guid) { throw new NotSupportedException(); }

        /// <summary>
        /// Get list of message logs based on the date time range
        /// </summary>
        /// <param name="dataFilter">Filter containing datestime range and entity guids</param>
        /// <returns>list of message logs based on date time range</returns>
        public IList<MessageLog> GetList(MsgHistReportFilter dataFilter)
        {
            if (dataFilter == null)
            {
                throw new ArgumentNullException(nameof(dataFilter));
            }

            // An empty guid list returns an empty result before any SQL is built; building it
            // would leave an empty WHERE () group.
            if (dataFilter.EntityGuids.Count == 0)
            {
                return new List<MessageLog>();
            }

            string sqlCommand = BuildGetListSqlString(dataFilter);

            using (IDbConnection connection = GetNewConnection())
            {
                using (SqlCommand sql = new SqlCommand(sqlCommand)) 
                {
                    // Both dates are typed as DateTime parameters, matching the @StartDateTime and
                    // @EndDateTime placeholders that BuildGetListSqlString writes.
                    sql.Parameters.Add("@StartDateTime", SqlDbType.DateTime);
                    sql.Parameters.Add("@EndDateTime", SqlDbType.DateTime);
                    sql.Parameters["@StartDateTime"].Value = dataFilter.StartDateTime();
                    sql.Parameters["@EndDateTime"].Value = dataFilter.EndDateTime();
                    if (dataFilter.UseMsgSearch)
                    {
                        // The search text is wrapped in % for a substring LIKE match. It is added
                        // only under the same UseMsgSearch flag that adds the LIKE clause, so the
                        // two stay in step.
                        sql.Parameters.AddWithValue("@MsgSearch", $"%{dataFilter.MsgSearch}%");
                    }
                    // The cast requires the factory to hand out a SqlConnection; any other
                    // IDbConnection throws InvalidCastException here.
                    sql.Connection = (SqlConnection)connection;
                    SqlDataReader reader = sql.ExecuteReader();

                    // Rows arrive one per log and page image pair, ordered so that all rows of one
                    // log are adjacent. A new id starts a new MessageLog, and repeated ids only
                    // add page ids.
                    Dictionary<int, MessageLog> myMap = new Dictionary<int, MessageLog>();
                    int previous = -1;
                    MessageLog current = null;
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        if (id != previous)
                        {
                            previous = id;
                            current = new MessageLog()
                            {
                                Id = reader.GetInt32(0),
                                DmsGuid = reader.GetGuid(1),
                                Timestamp = reader.GetDateTime(2),
                                Initiator = reader.GetString(3),
                                MessageMulti = reader.GetString(4),
                                Beacons = reader.GetBoolean(5),
                            };
                            // If the rows for one id were not adjacent, Add would throw on the
                            // repeated key.
                            myMap.Add(current.Id, current);
                            // Column 6 is the joined image id (pid). It is DB null when a log has
                            // no page images, so such logs keep an empty PageIds.
                            if (!reader.IsDBNull(6))
                            {
                                current.PageIds.Add(reader.GetInt32(6));
                            }
                        }
                        else if (!reader.IsDBNull(6))
                        {
                            current?.PageIds.Add(reader.GetInt32(6));
                        }
                    }

                    return new List<MessageLog>(myMap.Values);
                }
            }
        }

        private static string BuildGetListSqlString(MsgHistReportFilter dataFilter)
        {
            // The inner query selects and pages the log rows first and only then joins the page
            // images, so images do not count toward PageSize.
            var queryBuilder = new StringBuilder(
                "SELECT r.*, p.Id as pid FROM (" +
                   "SELECT id, DmsGuid, Timestamp, Initiator, MessageMulti, Beacons " +
                   "FROM DmsMessageLog l " +
                   "WHERE (");

            int i = 0;

            foreach (var dmsGuid in dataFilter.EntityGuids)
            {
                queryBuilder.Append($"l.DmsGuid = '{dmsGuid}' ");
                // i counts the ORs emitted: every guid except the last gets one, so three guids
                // give 'a OR b OR c'.
                if (i < dataFilter.EntityGuids.Count - 1)
                {
                    queryBuilder.Append("OR ");
                    i++;
                }
            }

            queryBuilder.Append(") " +
                "AND (l.Timestamp >= @StartDateTime) " +
                "AND (l.Timestamp <= @EndDateTime) ");

            if (dataFilter.UseMsgSearch)
            {
                queryBuilder.Append(
                    "AND l.MessageMulti LIKE @MsgSearch ");
            }

            queryBuilder.Append("ORDER BY l.Timestamp DESC ");
            // Page 0 skips nothing; Page 2 with PageSize 50 skips 100 rows and fetches rows 101 to
            // 150. OFFSET/FETCH needs the ORDER BY placed before it.
            queryBuilder.Append($"OFFSET {dataFilter.Page} * {dataFilter.PageSize} ROWS ");
            queryBuilder.Append($"FETCH NEXT {dataFilter.PageSize} ROWS ONLY) r ");
            queryBuilder.Append("LEFT JOIN DmsMessageLogPageImage p ON r.Id = p.MessageLogId ");
            // The outer ORDER BY repeats the timestamp order and adds r.id and p.id, so the rows
            // of one log sit together, which the reader loop in GetList depends on.
            queryBuilder.Append("ORDER BY r.Timestamp DESC, r.id ASC, p.id ASC");

            // Logs the full SQL text and the raw date values at debug level, since the parameter
            // values do not appear in the SQL text itself.
            Logger.Debug($"SQL: '{queryBuilder}': StartDateTime (unformatted) {dataFilter.StartDateTime()}, EndDateTime (unformattted) {dataFilter.EndDateTime()}");
            return queryBuilder.ToString();
        }

        /// <summary>
        /// N/A
        /// </summary>
        /// <param name="id">N/A</param>
        /// <returns>N/A</returns>
        public override MessageLog Get(int id) { throw new NotSupportedException(); }

        /// <summary>
        /// N/A.  To cleanup Log Records, we prepare and execute
        /// a bulk delete with database-scoped parameters in the
        /// LogCleanup() method (through the LoggingStoreProc)
        /// </summary>
        /// <param name="model">N/A</param>
        public override bool Delete(MessageLog model) { throw new NotSupportedException(); }
    }
}
