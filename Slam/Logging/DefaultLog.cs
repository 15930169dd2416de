/*
 * Writes SLAM log rows to SQL tables through LINQ to SQL DataContext commands, reading its
 * connection string, mail recipient and threshold from DefaultLogSettings. Events go to the
 * event-log table and are never filtered. Messages go to the message-log table only when their
 * severity reaches the configured threshold. When an insert fails, the exception is mailed through
 * ExceptionEmailer instead of being thrown.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Globalization;
using Slam.Configuration;
using Slam.Data;
using Microsoft.SharePoint;

namespace Slam.Logging
{
    public class DefaultLog : ILog
    {
        private SPSite _site;
        private DefaultLogSettings _settings;

        /// <summary>
        /// The site, where one is given, is the one whose root web mails failures; else the
        /// current context's.
        /// </summary>
        public DefaultLog(SPSite site, DefaultLogSettings settings)
        {
            _site = site;
            _settings = settings;
        }

        /// <summary>
        /// Both the begin and end event hooks have no effect here; only WriteEvent stores events.
        /// </summary>
        public void BeginWriteEvent(EventType eventType, string typeName, string message)
        {
        }

        public void EndWriteEvent()
        {
        }

        public void WriteEvent(EventType eventType, string typeName, string message)
        {
            using (DataContext dataContext = new DataContext(_settings.ConnectionString))
            {
                // Row values are spliced into SQL text as literals, so every apostrophe is
                // doubled: a type name O'Neil becomes 'O''Neil'. The timestamp is formatted in the
                // invariant culture so that SQL convert style 101 (month/day/year) parses it.
                string logValue = string.Format("convert(datetime, '{0}', 101), '{1}', '{2}', '{3}'", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), eventType.ToString(), typeName.Replace("'", "''"), message.Replace("'", "''"));

                try
                {
                    // Runs SlamItemContext.CommitActivity as the command, passing the insert text
                    // built from Queries.InsertLogItem, the data schema and the event table name
                    // as its argument.
                    dataContext.ExecuteCommand(SlamItemContext.CommitActivity, string.Format(Queries.InsertLogItem, Constants.Data.DataSchema, Constants.Data.EventLogTableName, logValue));
                }
                catch (Exception ex)
                {
                    // A failed insert is mailed with the full SQL text instead of thrown, so
                    // callers never see logging errors.
                    ExceptionEmailer.Send((_site ?? SPContext.Current.Site).RootWeb, _settings.ErrorEmailToAddress, new Exception("Logging error: " + string.Format(Queries.InsertLogItem, Constants.Data.DataSchema, Constants.Data.EventLogTableName, logValue) + Environment.NewLine + ex.ToString()));
                }
            }
        }

        /// <summary>
        /// The exception is logged at Error, the highest severity, so it passes any threshold. It
        /// is then mailed whether or not the insert succeeded.
        /// </summary>
        public void WriteException(Exception ex)
        {
            WriteMessage(MessageSeverity.Error, ex.ToString());
            
            ExceptionEmailer.Send((_site ?? SPContext.Current.Site).RootWeb, _settings.ErrorEmailToAddress, ex);
        }

        public void WriteMessage(MessageSeverity severity, string message)
        {
            // The comparison follows the enum's declaration order. With a Warning threshold,
            // Information is dropped, while Warning and Error are written.
            if (severity >= _settings.SeverityThreshold)
            {
                using (DataContext dataContext = new DataContext(_settings.ConnectionString))
                {
                    // Message rows carry three values with a millisecond timestamp, whereas event
                    // rows carry four values and are timed to the second.
                    string logValue = string.Format("convert(datetime, '{0}', 101), '{1}', '{2}'", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture), severity.ToString(), message.Replace("'", "''"));

                    try
                    {
                        dataContext.ExecuteCommand(SlamItemContext.CommitActivity, string.Format(Queries.InsertLogItem, Constants.Data.DataSchema, Constants.Data.MessageLogTableName, logValue));
                    }
                    catch (Exception ex)
                    {
                        // The mail goes to the root web of the given site, or of the current
                        // context's site when none was given.
                        ExceptionEmailer.Send((_site ?? SPContext.Current.Site).RootWeb, _settings.ErrorEmailToAddress, new Exception("Logging error: " + string.Format(Queries.InsertLogItem, Constants.Data.DataSchema, Constants.Data.MessageLogTableName, logValue) + Environment.NewLine + ex.ToString()));
                    }
                }
            }
        }
    }
}
