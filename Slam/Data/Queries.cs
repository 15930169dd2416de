namespace Slam.Data
{
    /// <summary>
    /// SQL formats; {0} is the schema and {1} the table. Doubled braces stay as the placeholders
    /// of the command's parameters.
    /// </summary>
    internal static class Queries
    {
        /// <summary>
        /// {2} is the list of values.
        /// </summary>
        public const string InsertLogItem = "INSERT INTO [{0}].[{1}] VALUES ({2})";

        /// <summary>
        /// {2} is the list of columns, {3} the list of their parameters.
        /// </summary>
        public const string InsertItem = "INSERT INTO [{0}].[{1}] ({2}) VALUES ({3})";

        /// <summary>
        /// {2} is the list of assignments; parameters 0 and 1 are the list ID and the item ID.
        /// </summary>
        public const string UpdateItem = "UPDATE [{0}].[{1}] SET {2} WHERE [ListID] = {{0}} AND [ListItemID] = {{1}}";

        /// <summary>
        /// Parameters 0 and 1 are the list ID and the item ID.
        /// </summary>
        public const string DeleteItem = "DELETE FROM [{0}].[{1}] WHERE [ListID] = {{0}} AND [ListItemID] = {{1}}";
    }
}
