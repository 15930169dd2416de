/*
 * Holds the settings read by DefaultLog: a connection string, an error mail recipient and a
 * minimum message severity. All three are set only by the constructor and exposed as read-only
 * properties, so an instance never changes after construction.
 */
namespace Slam.Logging
{
    public class DefaultLogSettings
    {
        private string _connectionString;
        private string _errorEmailToAddress;
        private MessageSeverity _severityThreshold;

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        public string ErrorEmailToAddress
        {
            get
            {
                return _errorEmailToAddress;
            }
        }

        /// <summary>
        /// Messages ranked below this value in MessageSeverity order are not written.
        /// </summary>
        public MessageSeverity SeverityThreshold
        {
            get
            {
                return _severityThreshold;
            }
        }

        public DefaultLogSettings(string connectionString, string errorEmailToAddress, MessageSeverity severityThreshold)
        {
            _connectionString = connectionString;
            _errorEmailToAddress = errorEmailToAddress;
            _severityThreshold = severityThreshold;
        }
    }
}
