using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Xml.Linq;
using Slam.Configuration;

namespace Slam.Data
{
    /// <summary>
    /// Writes item rows to the SQL Server tables [SLAM].[type name], with the values as parameters,
    /// committed or rolled back by SlamItemContext.CommitActivity.
    /// </summary>
    public class SqlDataServices : IDataServices
    {
        private IConfigurationManager _configurationManager;

        /// <summary>
        /// Registers the "ConnectionString" section: the ConnectionString attribute of the
        /// configuration's root.
        /// </summary>
        public SqlDataServices(IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
            _configurationManager.RegisterSection("ConnectionString", config => (string)((XDocument)config).Root.Attribute("ConnectionString"));
        }

        /// <summary>
        /// Inserts ListID, ListItemID, the field values, CreatedBy and ModifiedBy.
        /// </summary>
        public void InsertItem(string typeName, Guid listId, int listItemId, IDictionary<string, object> fieldValues, string userName)
        {
            List<string> columns = new[] { "ListID", "ListItemID" }.Concat(fieldValues.Keys).Concat(new[] { "CreatedBy", "ModifiedBy" }).ToList();
            List<object> values = new object[] { listId, listItemId }.Concat(fieldValues.Values).Concat(new[] { userName, userName }).ToList();
            Execute(string.Format(Queries.InsertItem, Constants.Data.DataSchema, typeName, string.Join(", ", columns.Select(c => "[" + c + "]")), string.Join(", ", columns.Select((c, i) => "{" + i + "}"))), values);
        }

        /// <summary>
        /// Updates the field values and ModifiedBy of the item's row.
        /// </summary>
        public void UpdateItem(string typeName, Guid listId, int listItemId, IDictionary<string, object> fieldValues, string userName)
        {
            List<string> columns = fieldValues.Keys.Concat(new[] { "ModifiedBy" }).ToList();
            List<object> values = new object[] { listId, listItemId }.Concat(fieldValues.Values).Concat(new[] { userName }).ToList();
            Execute(string.Format(Queries.UpdateItem, Constants.Data.DataSchema, typeName, string.Join(", ", columns.Select((c, i) => "[" + c + "] = {" + (i + 2) + "}"))), values);
        }

        public void DeleteItem(string typeName, Guid listId, int listItemId)
        {
            Execute(string.Format(Queries.DeleteItem, Constants.Data.DataSchema, typeName), new List<object> { listId, listItemId });
        }

        private void Execute(string command, List<object> values)
        {
            using (DataContext dataContext = new DataContext(_configurationManager.GetSection<string>("ConnectionString")))
            {
                dataContext.ExecuteCommand(SlamItemContext.CommitActivity, command, values.ToArray());
            }
        }
    }
}
