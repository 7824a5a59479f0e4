/*
 * Checks the event helpers against an in-process Engine and the logging bridge against the
 * standard error stream. CreateEventIfNeeded should create an event once and return the same id
 * when called again. RaiseEvent should deliver an event only for a name that was created. The
 * logging test redirects standard error, writes through a Common.Logging logger after the platform
 * logger manager is initialized, and reads the captured text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Logging;
using Lantedor.ITS.Common.ITSCommon.Events;
using Lantedor.ITS.Common.ITSCommon.Logging;
using Lantedor.Sdk;
using Xunit;

namespace ITSCommon.Tests
{
    public class EventAndLoggingTests
    {
        [Fact]
        public void CustomEventIsCreatedOnceAndRaisedOnAnEntity()
        {
            var engine = new Engine();
            var received = new List<CustomEventReceivedEventArgs>();
            // Each received event is cast to CustomEventReceivedEventArgs.
            engine.EventReceived += (s, e) => received.Add((CustomEventReceivedEventArgs)e);

            Assert.True(EventUtil.CreateEventIfNeeded(engine, "Gps unit status update", out var id, out var created));
            Assert.True(created);
            Assert.True(EventUtil.CreateEventIfNeeded(engine, "Gps unit status update", out var againId, out var createdAgain));
            Assert.False(createdAgain);
            Assert.Equal(id, againId);

            var unit = Guid.NewGuid();
            EventUtil.RaiseEvent(engine, unit, "Gps unit status update", "moving");
            // An event name that was never created produces nothing, so Assert.Single finds only
            // the moving event.
            EventUtil.RaiseEvent(engine, unit, "No such event", "lost");

            var raised = Assert.Single(received);
            Assert.Equal(EventType.CustomEvent, raised.EventType);
            Assert.Equal(unit, raised.SourceGuid);
            Assert.Equal(id, raised.CustomEventId);
            Assert.Equal("moving", raised.Message);
        }

        [Fact]
        public void CommonLoggingWritesThroughThePlatformLogger()
        {
            var console = Console.Error;
            var captured = new StringWriter();
            // Standard error is swapped for a StringWriter so the log lines can be read. The
            // finally block puts the original stream back even if logging throws.
            Console.SetError(captured);
            try
            {
                LantedorLoggerManager.Initialize();
                var log = LogManager.GetLogger(typeof(EventAndLoggingTests));
                log.Info("unit started");
                log.Warn("link lost", new IOException("reset by peer"));
            }
            finally
            {
                Console.SetError(console);
            }

            var text = captured.ToString();
            // The expected format is the level in brackets, the logger's full type name, a colon
            // and the message. The exception's message also appears in the text.
            Assert.Contains("[Information] ITSCommon.Tests.EventAndLoggingTests: unit started", text);
            Assert.Contains("[Warning] ITSCommon.Tests.EventAndLoggingTests: link lost", text);
            Assert.Contains("reset by peer", text);
        }
    }
}
