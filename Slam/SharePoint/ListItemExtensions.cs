using Microsoft.SharePoint;
using Slam.Configuration;

namespace Slam.SharePoint
{
    /// <summary>
    /// SLAM's operations on a list item; each hands on to the IListItemExtensions that the item's
    /// list resolves.
    /// </summary>
    public static class ListItemExtensions
    {
        /// <summary>
        /// The item's configured type, or null when it has none.
        /// </summary>
        public static ConfiguredType GetSlamConfiguredType(this SPListItem item)
        {
            return Resolve(item).GetSlamConfiguredType(item);
        }

        /// <summary>
        /// A new SLAM ID for the item. Neither flag changes anything in this implementation.
        /// </summary>
        public static string GetUniqueId(this SPListItem item, bool runElevated, bool allowUnsafeUpdates)
        {
            return Resolve(item).GetUniqueId(item, runElevated, allowUnsafeUpdates);
        }

        /// <summary>
        /// Validates the item against its configured type and, unless validateOnly, writes its row.
        /// </summary>
        public static void SlamUpdate(this SPListItem item, bool commitActivity, bool ignoreRequiredFields, bool validateOnly, string userName, bool isNew)
        {
            Resolve(item).SlamUpdate(item, commitActivity, ignoreRequiredFields, validateOnly, userName, isNew);
        }

        /// <summary>
        /// Deletes the item's row; false cancels the delete. ignoreRequiredFields and userName
        /// change nothing in this implementation.
        /// </summary>
        public static bool SlamDelete(this SPListItem item, bool commitActivity, bool ignoreRequiredFields, string userName)
        {
            return Resolve(item).SlamDelete(item, commitActivity, ignoreRequiredFields, userName);
        }

        private static IListItemExtensions Resolve(SPListItem item)
        {
            return new TypeContainer(item.ParentList).Resolve<IListItemExtensions>();
        }
    }
}
