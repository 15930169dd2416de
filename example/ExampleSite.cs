using Microsoft.SharePoint;
using Slam.FieldTypes;

namespace Slam.Example
{
    /// <summary>
    /// The example's site, set up as an administrator would deploy SLAM on it.
    /// </summary>
    public static class ExampleSite
    {
        private static readonly object _lock = new object();
        private static bool _created;

        /// <summary>
        /// Opens the root web of http://localhost, creating the lists Products and Tasks on first use.
        /// </summary>
        public static SPWeb Open()
        {
            SPWeb web = new SPSite("http://localhost").RootWeb;
            lock (_lock)
            {
                if (!_created)
                {
                    CreateList(web, "Products", true);
                    CreateList(web, "Tasks", false);
                    _created = true;
                }
            }
            return web;
        }

        /// <summary>
        /// Creates the list with a SLAM ID field and registers SLAM's item event receivers on it.
        /// Tests create their lists with it too.
        /// </summary>
        public static SPList CreateList(SPWeb web, string title, bool generateValue)
        {
            SPList list = web.Lists[web.Lists.Add(title, title, SPListTemplateType.GenericList)];
            SlamIdField field = new SlamIdField(list.Fields, "SlamIdField", "SlamId");
            list.Fields.Add(field);
            field.GenerateValue = generateValue;
            field.ShowInForms = true;
            field.Update();

            foreach (SPEventReceiverType type in new[] { SPEventReceiverType.ItemAdding, SPEventReceiverType.ItemAdded, SPEventReceiverType.ItemUpdating, SPEventReceiverType.ItemUpdated, SPEventReceiverType.ItemDeleting })
            {
                list.EventReceivers.Add(type, typeof(ContentTypeEventManager).Assembly.FullName, typeof(ContentTypeEventManager).FullName);
            }
            return list;
        }
    }
}
