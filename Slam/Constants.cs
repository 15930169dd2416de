namespace Slam
{
    /// <summary>
    /// Names shared by SLAM's parts.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Names in SLAM's database.
        /// </summary>
        public static class Data
        {
            public const string DataSchema = "SLAM";
            public const string EventLogTableName = "EventLog";
            public const string MessageLogTableName = "MessageLog";
        }
    }
}
