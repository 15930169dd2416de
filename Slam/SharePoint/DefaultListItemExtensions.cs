using System;
using System.Linq;
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.Data;
using Slam.Exceptions;

namespace Slam.SharePoint
{
    /// <summary>
    /// Finds an item's configured type and keeps its row in the database in step with the item.
    /// </summary>
    public class DefaultListItemExtensions : IListItemExtensions
    {
        private IConfigurationManager _configurationManager;
        private IDataServices _dataServices;

        public DefaultListItemExtensions(IConfigurationManager configurationManager, IDataServices dataServices)
        {
            _configurationManager = configurationManager;
            _dataServices = dataServices;
        }

        /// <summary>
        /// The type configured for the item's list by title, else for its content type by name, in
        /// the "TypeProfiles" section that the component factory registers; null when none.
        /// </summary>
        public ConfiguredType GetSlamConfiguredType(SPListItem item)
        {
            SPWeb web = item.ParentList.ParentWeb;
            XmlTypeProfileSection section = _configurationManager.GetSection<XmlTypeProfileSection>("TypeProfiles");
            string typeProfile;
            ConfiguredType type = section.FindType(web.Site.Url, web.ServerRelativeUrl, t => !t.ContentType && t.Name == item.ParentList.Title, out typeProfile);
            SPContentType contentType = item.ContentType;
            if (type == null && contentType != null)
            {
                type = section.FindType(web.Site.Url, web.ServerRelativeUrl, t => t.ContentType && t.Name == contentType.Name, out typeProfile);
            }
            return type;
        }

        /// <summary>
        /// The configured type's TypeIdDefinition filled with a new GUID ("N" form), or the GUID
        /// alone. Neither flag changes anything in this implementation.
        /// </summary>
        public string GetUniqueId(SPListItem item, bool runElevated, bool allowUnsafeUpdates)
        {
            string id = Guid.NewGuid().ToString("N");
            ConfiguredType type = GetSlamConfiguredType(item);
            return type == null || string.IsNullOrEmpty(type.TypeIdDefinition) ? id : string.Format(type.TypeIdDefinition, id);
        }

        /// <summary>
        /// Does nothing for an item of no configured type. Else sets SlamItemContext.CommitActivity,
        /// throws when a required field is missing (unless ignoreRequiredFields), and unless
        /// validateOnly inserts (isNew) or updates the item's row.
        /// </summary>
        public void SlamUpdate(SPListItem item, bool commitActivity, bool ignoreRequiredFields, bool validateOnly, string userName, bool isNew)
        {
            ConfiguredType type = GetSlamConfiguredType(item);
            if (type == null)
            {
                return;
            }
            SlamItemContext.CommitActivity = commitActivity;

            if (!ignoreRequiredFields)
            {
                Field missing = type.Fields.FirstOrDefault(f => f.Required && !item.Fields.ContainsField(f.Name));
                if (missing != null)
                {
                    throw new SlamException("Required field " + missing.Name + " of " + type.Name + " is not in list " + item.ParentList.Title);
                }
            }
            if (validateOnly)
            {
                return;
            }

            var values = type.Fields.Where(f => item.Fields.ContainsField(f.Name)).ToDictionary(f => f.Name, f => item[f.Name]);
            if (isNew)
            {
                _dataServices.InsertItem(type.Name, item.ParentList.ID, item.ID, values, userName);
            }
            else
            {
                _dataServices.UpdateItem(type.Name, item.ParentList.ID, item.ID, values, userName);
            }
        }

        /// <summary>
        /// Deletes the item's row under the same commit rule as SlamUpdate and returns true; true
        /// with nothing done for an item of no configured type. ignoreRequiredFields and userName
        /// change nothing in this implementation.
        /// </summary>
        public bool SlamDelete(SPListItem item, bool commitActivity, bool ignoreRequiredFields, string userName)
        {
            ConfiguredType type = GetSlamConfiguredType(item);
            if (type != null)
            {
                SlamItemContext.CommitActivity = commitActivity;
                _dataServices.DeleteItem(type.Name, item.ParentList.ID, item.ID);
            }
            return true;
        }
    }
}
