/*
 * Answers a message history report query by reading stored message logs page by page and sending
 * each page back through the engine's report manager as its own result. RunReportData builds a
 * filter from the query and then loops: it fetches logs, fills a fresh MessageHistory table
 * through GetDataTable and AddRow, wraps the table in a DataSet and sends it under the request's
 * message id. It then feeds the row count back to the filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Common.Logging;
using DMSComms.MULTI;
using ITSCommon.Serialization;
using Lantedor.ITS.Common.ITSCommon.Util;
using Lantedor.ITS.DMS.Common.Reports;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.Sdk;
using Lantedor.Sdk.EventsArgs;
using Lantedor.Sdk.Queries;

namespace Lantedor.ITS.DMS.Server.Reports
{
    public static class MessageHistoryReport
    {
        public static void RunReportData(IEngine engine, Guid pluginGuid, IDbManager dbManager,
            ReportQueryReceivedEventArgs args, CustomQuery customQuery)
        {
            // Both values are used right away below, so a null fails here with the argument name
            // rather than later inside the loop.
            if (dbManager is null)
            {
                throw new ArgumentNullException(nameof(dbManager));
            }
            if (customQuery is null)
            {
                throw new ArgumentNullException(nameof(customQuery));
            }
            // The query's MaximumResultCount sets the page size, the maximum result count and the
            // last page size alike; paging starts at page 0 with no rows counted, and the query's
            // raw FilterData goes to the filter's constructor.
            var filter = new MsgHistReportFilter(customQuery.FilterData)
                {
                    EntityGuids = customQuery.QueryEntities,
                    TimeRange = new TimeRange(customQuery.TimeRange.DateTime, customQuery.TimeRange.TimeSpan),
                    PageSize = customQuery.MaximumResultCount,
                    MaxResultCount = customQuery.MaximumResultCount,
                    LastPageSize = customQuery.MaximumResultCount,
                    Page = 0,
                    TotalCount = 0
                };
            // The filter decides when to stop, so a large result reaches the client as several
            // results that share one query id.
            while (filter.Continue)
            {
                var logs = dbManager.GetMsgHistReportResults(filter);
                // A new table on each pass keeps rows from earlier pages from being sent again.
                var resTable = GetDataTable();
                foreach (var log in logs)
                {
                    AddRow(resTable, log);
                }
                var reportData = new DataSet();
                reportData.Tables.Add(resTable);
                SendQueryResult(engine, args, pluginGuid, reportData);
                // The filter learns how many rows this page returned so it can advance; a page
                // with no rows has still been sent by this point.
                filter.Update(logs.Count);
            }
        }

        /// <summary>
        /// Marks one page as a successful generic data report, tagged with the query source and
        /// this plugin's guid as result source.
        /// </summary>
        private static void SendQueryResult(IEngine engine, ReportQueryReceivedEventArgs args, Guid pluginGuid, DataSet dataSet)
        {
            var reportMgr = engine.ReportManager;

            // Bundle up the results and send them back to the requesting Security Client
            int queryId = args.MessageId;
            var result = new ReportQueryResults();
            result.Error = new QueryResultError {ErrorType = ErrorType.Success};
            result.QuerySource = args.QuerySource;
            result.ReportQueryType = ReportQueryType.GenericDataReport;
            result.ResultSource = pluginGuid;
            result.Results = dataSet;
            result.Succeeded = true;

            reportMgr.SendQueryResult(queryId, result);
        }

        private static void AddRow(DataTable table, Persistence.Models.MessageLog log)
        {
            var row = table.NewRow();
            row["LogId"] = log.Id;
            row["Id"] = log.DmsGuid;
            // Msg holds the MULTI text converted to plain text, while PlainMultiMsg below keeps
            // the stored MULTI string unchanged.
            row["Msg"] = MultiUtils.MultiToPlainText(log.MessageMulti);
            row["Timestamp"] = log.Timestamp;
            row["Initiator"] = log.Initiator;
            row["Beacons"] = log.Beacons;
            row["PlainMultiMsg"] = log.MessageMulti;
            // Every row this report writes is flagged as a report row.
            row["IsReport"] = true;
            // Page ids go into a string column, so the list is serialized into one string.
            row["PageImageIds"] = SerializationHelper.Serialize(log.PageIds);

            table.Rows.Add(row);
        }

        private static DataTable GetDataTable()
        {
            DataTable table = new DataTable("MessageHistory");
            // Column names must match the keys AddRow sets, since setting a missing column by name
            // throws; Timestamp is marked UTC so its values keep that kind in the DataSet.
            table.Columns.AddRange(
                new[]
                {
                    new DataColumn("LogId", typeof(int)),
                    new DataColumn("Id", typeof(Guid)),
                    new DataColumn("Msg", typeof(string)),
                    new DataColumn("Timestamp", typeof(DateTime)) {DateTimeMode = DataSetDateTime.Utc},
                    new DataColumn("Initiator", typeof(string)),
                    new DataColumn("Beacons", typeof(bool)),
                    new DataColumn("PlainMultiMsg", typeof(string)),
                    new DataColumn("IsReport", typeof(bool)),
                    new DataColumn("PageImageIds", typeof(string))
                }
            );
            return table;
        }
    }
}
