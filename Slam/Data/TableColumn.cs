/*
 * Pairs a column name with its data type as two unvalidated strings, both null until set.
 */
namespace Slam.Data
{
    ///<summary>
    ///Class representing a column of database data
    ///</summary>
    internal class TableColumn
    {
        private string tableColumnName;
        public string Name
        {
            get { return tableColumnName; }
            set { tableColumnName = value; }
        }

        /// <summary>
        /// Kept as free text, so nothing here checks it against any list of database types.
        /// </summary>
        private string tableColumnDataType;
        public string DataType
        {
            get { return tableColumnDataType; }
            set { tableColumnDataType = value; }
        }
    }
}
