using Microsoft.SharePoint;
using Slam.Configuration;

namespace Slam.SharePoint
{
    /// <summary>
    /// The work behind the SPListItem extension methods, resolved per list through TypeContainer.
    /// </summary>
    public interface IListItemExtensions
    {
        ConfiguredType GetSlamConfiguredType(SPListItem item);

        string GetUniqueId(SPListItem item, bool runElevated, bool allowUnsafeUpdates);

        void SlamUpdate(SPListItem item, bool commitActivity, bool ignoreRequiredFields, bool validateOnly, string userName, bool isNew);

        bool SlamDelete(SPListItem item, bool commitActivity, bool ignoreRequiredFields, string userName);
    }
}
