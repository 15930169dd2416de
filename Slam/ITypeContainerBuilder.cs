/*
 * Creates an ITypeContainer configured for a given SharePoint content type or list.
 */
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.Internal;

namespace Slam
{
    public interface ITypeContainerBuilder
    {
        ITypeContainer Build(SPContentType contentType);
        ITypeContainer Build(SPList list);
    }
}
