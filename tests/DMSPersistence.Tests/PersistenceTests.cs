/*
 * Tests the persistence layer without a database. The message-history SQL is taken straight from
 * the handler's private static builder through reflection and checked as text. DbManager and the
 * handlers run against a recording connection, so the tests check which statements were issued, in
 * what order, and with which parameters. The failed-read test hands DbManager a factory that
 * throws on every connection request.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using DMSComms;
using ITSCommon.Serialization;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.Common.ITSCommon.Util;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Reports;
using Lantedor.ITS.DMS.Persistence;
using Lantedor.ITS.DMS.Persistence.Handlers;
using Lantedor.ITS.DMS.Persistence.Models;
using Xunit;

namespace DMSPersistence.Tests
{
    public class MessageHistoryQueryTests
    {
        /// <summary>
        /// Fixed guids, so that their text can be written out in the expected SQL.
        /// </summary>
        private static readonly Guid SignA = new Guid("11111111-1111-1111-1111-111111111111");
        private static readonly Guid SignB = new Guid("22222222-2222-2222-2222-222222222222");

        private static string QueryText(MsgHistReportFilter filter)
        {
            // Reflection on a private static method: if it is renamed or its signature changes,
            // GetMethod returns null and Invoke throws NullReferenceException.
            var build = typeof(MessageLogHandler).GetMethod("BuildGetListSqlString", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)build.Invoke(null, new object[] { filter });
        }

        [Fact]
        public void A_search_on_two_signs_pages_the_logs_between_the_dates_and_joins_their_page_images()
        {
            var filter = new MsgHistReportFilter(SerializationHelper.Serialize(new DmsMessageHistoryFilterData { Search = "ROAD" }))
            {
                // Page 2 with 50 rows per page becomes OFFSET 2 * 50, skipping 100 rows, so pages
                // count from zero. The sign guids appear as literals in the WHERE clause, while
                // the time range and search text are parameters.
                EntityGuids = new Collection<Guid> { SignA, SignB },
                TimeRange = new TimeRange(new DateTime(2026, 1, 1), TimeSpan.FromDays(1)),
                Page = 2,
                PageSize = 50
            };

            var sql = QueryText(filter);

            // The logs are paged in an inner query aliased r, and their page images are then LEFT
            // JOINed, so a log with no images still yields one row.
            Assert.Contains($"WHERE (l.DmsGuid = '{SignA}' OR l.DmsGuid = '{SignB}' ) " +
                            "AND (l.Timestamp >= @StartDateTime) AND (l.Timestamp <= @EndDateTime) " +
                            "AND l.MessageMulti LIKE @MsgSearch ORDER BY l.Timestamp DESC " +
                            "OFFSET 2 * 50 ROWS FETCH NEXT 50 ROWS ONLY) r " +
                            "LEFT JOIN DmsMessageLogPageImage p ON r.Id = p.MessageLogId", sql);
            // The outer ordering keeps each log's image rows together and in id order, newest log
            // first.
            Assert.EndsWith("ORDER BY r.Timestamp DESC, r.id ASC, p.id ASC", sql);
        }

        [Fact]
        public void Without_search_text_the_query_has_no_search_clause()
        {
            var filter = new MsgHistReportFilter(SerializationHelper.Serialize(new DmsMessageHistoryFilterData { Search = "" }))
            {
                EntityGuids = new Collection<Guid> { SignA },
                TimeRange = new TimeRange(new DateTime(2026, 1, 1), TimeSpan.FromDays(1))
            };

            var sql = QueryText(filter);

            // Empty search text turns message search off.
            Assert.False(filter.UseMsgSearch);
            Assert.DoesNotContain("LIKE", sql);
            Assert.Contains($"WHERE (l.DmsGuid = '{SignA}' ) AND (l.Timestamp >= @StartDateTime) AND (l.Timestamp <= @EndDateTime) ORDER BY", sql);
            // Without Page and PageSize set, the query uses page 0 and 500 rows.
            Assert.Contains("OFFSET 0 * 500 ROWS FETCH NEXT 500 ROWS ONLY", sql);
        }

        [Fact]
        public void A_search_on_no_signs_finds_no_logs_and_queries_nothing()
        {
            var connection = new RecordingConnection();
            // The filter accepts null filter data.
            var filter = new MsgHistReportFilter(null)
            {
                EntityGuids = new Collection<Guid>(),
                TimeRange = new TimeRange(new DateTime(2026, 1, 1), TimeSpan.FromDays(1))
            };

            // With no signs selected, DbManager returns an empty result without running a single
            // statement.
            Assert.Empty(new DbManager(connection).GetMsgHistReportResults(filter));
            Assert.Empty(connection.Commands);
        }
    }

    public class LibraryMessageTests
    {
        /// <summary>
        /// Parameter names are recorded without their leading '@'.
        /// </summary>
        private static object Parameter(RecordedCommand command, string name)
        {
            return command.Parameters[name];
        }

        [Fact]
        public void A_shared_library_message_is_stored_without_a_tags_column_and_its_tags_are_linked()
        {
            var connection = new RecordingConnection();
            // The Tags initializer adds to the message's existing collection.
            var msg = new DMSLibraryMsg(Guid.NewGuid(), "Closure")
            {
                Msg = new DMSMessage("ROAD[nl]CLOSED", true, "operator"),
                Tags = { new DMSTag { Id = 7, Name = "closure" } }
            };

            var id = new DbManager(connection).AddSharedLibraryMsg(msg);

            // The id is the 1 that the recording connection returns for every scalar; the same
            // value shows up as MsgId in the tag link.
            Assert.Equal(1, id);
            // The insert of the message, then the link for its one tag.
            Assert.Equal(2, connection.Commands.Count);
            var insert = connection.Commands[0];
            Assert.StartsWith("INSERT INTO [DmsRoleLibraryMsg] (", insert.CommandText);
            Assert.DoesNotContain("[Tags]", insert.CommandText);
            // Id is left out of the insert, and tags go to a separate table rather than a column.
            Assert.DoesNotContain("[Id]", insert.CommandText);
            Assert.Equal("ROAD[nl]CLOSED", Parameter(insert, "MsgMulti"));
            Assert.Equal(msg.Id, Parameter(insert, "LibraryMsgGuid"));
            var link = connection.Commands[1];
            Assert.StartsWith("INSERT INTO DmsRoleLibraryMsgTag", link.CommandText);
            Assert.Equal(1, Parameter(link, "MsgId"));
            Assert.Equal(7, Parameter(link, "TagId"));
        }

        [Fact]
        public void A_sign_library_message_is_stored_without_a_tags_column()
        {
            var connection = new RecordingConnection();
            var msg = new DmsSignLibraryMsg { DmsGuid = Guid.NewGuid(), MsgMulti = "SLOW", Name = "Slow" };
            msg.Tags.Add(new DmsTag { Id = 3 });

            // Only one statement is issued even though the message has a tag.
            new DmsSignLibraryHandler(connection).Insert(msg);

            var insert = connection.Commands.Single();
            Assert.StartsWith("INSERT INTO [DmsSignLibraryMsg] (", insert.CommandText);
            Assert.DoesNotContain("[Tags]", insert.CommandText);
            Assert.Equal(msg.DmsGuid, Parameter(insert, "DmsGuid"));
        }
    }

    public class FailedReadTests
    {
        /// <summary>
        /// A database that cannot be reached.
        /// </summary>
        private sealed class UnreachableDatabase : IDbConnectionFactory
        {
            public IDbConnection GetConnection() => throw new InvalidOperationException("The database cannot be reached.");

            public string GetConnectionString() => string.Empty;
        }

        [Fact]
        public void A_failed_read_of_a_signs_category_filters_gives_none()
        {
            // DbManager turns the failed read into an empty result.
            Assert.Empty(new DbManager(new UnreachableDatabase()).GetDmsCategoryFilters(Guid.NewGuid()));
        }
    }

    public class RetentionTests
    {
        [Fact]
        public void Retention_cleanup_ends_by_deleting_the_older_message_logs()
        {
            // Zero affected rows makes every delete report that nothing was removed, and
            // RetentionCleanup then returns false.
            var connection = new RecordingConnection { AffectedRows = 0 };
            var threshold = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The recording connection reports no row deleted.
            Assert.False(new DbManager(connection).RetentionCleanup(threshold, 100, 0));

            // The first statement deletes in batches of the given size (100), with the threshold
            // written into the SQL text.
            Assert.StartsWith("DELETE TOP(100) FROM dbo.DmsMessageLog WHERE Timestamp < '2026-01-01T00:00:00", connection.Commands[0].CommandText);
            var last = connection.Commands.Last();
            // The last statement deletes every log older than the threshold, passed as parameter
            // p0.
            Assert.Equal("DELETE FROM [DmsMessageLog] WHERE ([Timestamp] < @p0)", last.CommandText);
            Assert.Equal(threshold, last.Parameters["p0"]);
        }
    }
}
