/*
 * Tests of DefaultLog that build a log through the Log helper and check what it writes to the
 * database and what it mails. The constructor drains Env.TakeStatements, clears SPUtility.Outbox
 * and sets SPContext.Current to the Products list, so each test sees only its own statements and
 * mails. Successful writes show up as single INSERT statements. Failed writes and written
 * exceptions show up as mails to the address given in the settings.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Slam.Logging;
using Xunit;

namespace Slam.Tests
{
    public class LogTests
    {
        public LogTests()
        {
            // Drains statements left by earlier tests, so the Assert.Single and Assert.Empty
            // checks below count only this test's output.
            Env.TakeStatements();
            SPUtility.Outbox.Clear();
            SPContext.Current = SPContext.GetContext(null, 0, Env.Web.Lists["Products"].ID, Env.Web);
        }

        private static DefaultLog Log(string connectionString, MessageSeverity threshold, SPSite site = null)
        {
            // Every log gets the same admin address, which the last test reads back as the mail
            // recipient; site stays null unless a test hands one in.
            return new DefaultLog(site, new DefaultLogSettings(connectionString, "admin@example.com", threshold));
        }

        [Fact]
        public void WriteEventInsertsOneEventRow()
        {
            Log(Env.ConnectionString, MessageSeverity.Error).WriteEvent(EventType.Update, "Products", "it's changed");
            // The expected SQL has the apostrophe doubled ('it''s') and a datetime in mm/dd/yyyy
            // form with style 101 and no milliseconds.
            Assert.Matches(@"^INSERT INTO \[SLAM\]\.\[EventLog\] VALUES \(convert\(datetime, '\d\d/\d\d/\d{4} \d\d:\d\d:\d\d', 101\), 'Update', 'Products', 'it''s changed'\)$", Assert.Single(Env.TakeStatements()));
        }

        [Fact]
        public void WriteMessageKeepsToTheThresholdAndCommitActivity()
        {
            DefaultLog log = Log(Env.ConnectionString, MessageSeverity.Warning);
            // Information ranks below the Warning threshold, so nothing is written; the Warning
            // message after it, at the threshold, is written once.
            log.WriteMessage(MessageSeverity.Information, "below");
            Assert.Empty(Env.TakeStatements());
            log.WriteMessage(MessageSeverity.Warning, "at");
            // Unlike the event log, the message log timestamp carries three digits of
            // milliseconds.
            Assert.Matches(@"^INSERT INTO \[SLAM\]\.\[MessageLog\] VALUES \(convert\(datetime, '\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3}', 101\), 'Warning', 'at'\)$", Assert.Single(Env.TakeStatements()));
            // With CommitActivity false, even an Error above the threshold writes nothing;
            // ResetContext in finally restores the flag so later tests still commit.
            SlamItemContext.CommitActivity = false;
            try
            {
                log.WriteMessage(MessageSeverity.Error, "rolled back");
            }
            finally
            {
                SlamItemContext.ResetContext();
            }
            Assert.Empty(Env.TakeStatements());
        }

        [Fact]
        public void FailuresAndExceptionsAreMailed()
        {
            // The exception is stored as an Error message holding its type and text, and the same
            // text is mailed.
            Log(Env.ConnectionString, MessageSeverity.Error).WriteException(new InvalidOperationException("boom"));
            Assert.Contains("'Error', 'System.InvalidOperationException: boom'", Assert.Single(Env.TakeStatements()));
            Assert.Contains("System.InvalidOperationException: boom", Assert.Single(SPUtility.Outbox).Body);

            SPUtility.Outbox.Clear();
            // Binding to port 0 takes a free port, and stopping the listener leaves it with
            // nothing listening, so the connection below is refused; Connect Timeout=2 bounds the
            // wait.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // As in a receiver or timer job: no current context, the site handed in.
            SPContext.Current = null;
            // The threshold lets the event through, but its INSERT fails, so a mail starting
            // "Logging error:" and carrying the failed statement goes to the configured address.
            Log("Data Source=127.0.0.1," + port + ";User ID=slam;Password=slam;Connect Timeout=2", MessageSeverity.Information, Env.Web.Site).WriteEvent(EventType.Create, "Products", "lost");
            Assert.StartsWith("Logging error: INSERT INTO [SLAM].[EventLog] VALUES (", Assert.Single(SPUtility.Outbox).Body);
            Assert.Equal("admin@example.com", SPUtility.Outbox[0].To.Single().Address);
        }
    }
}
