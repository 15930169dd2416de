using System;
using System.Collections.Generic;

namespace Slam.Data
{
    /// <summary>
    /// Writes the rows of configured types' items; each type has its table.
    /// </summary>
    public interface IDataServices
    {
        void InsertItem(string typeName, Guid listId, int listItemId, IDictionary<string, object> fieldValues, string userName);

        void UpdateItem(string typeName, Guid listId, int listItemId, IDictionary<string, object> fieldValues, string userName);

        void DeleteItem(string typeName, Guid listId, int listItemId);
    }
}
