using Microsoft.SharePoint;

namespace Slam.StructureMap
{
    /// <summary>
    /// Builds, and is, the container of a list or content type: it resolves components through the
    /// ComponentFactory with the type profile configured for that list or content type.
    /// </summary>
    public class StructureMapTypeContainer : ITypeContainerBuilder, ITypeContainer
    {
        private string _siteCollection;
        private string _site;
        private string _id;
        private string _typeName;

        public ITypeContainer Build(SPContentType contentType)
        {
            return new StructureMapTypeContainer { _siteCollection = contentType.ParentWeb.Site.Url, _site = contentType.ParentWeb.ServerRelativeUrl, _id = contentType.Id, _typeName = contentType.Name };
        }

        public ITypeContainer Build(SPList list)
        {
            return new StructureMapTypeContainer { _siteCollection = list.ParentWeb.Site.Url, _site = list.ParentWeb.ServerRelativeUrl, _id = list.ID.ToString(), _typeName = list.Title };
        }

        public T Resolve<T>()
        {
            return new ComponentFactory().GetInstance<T>(_siteCollection, _site, _id, _typeName);
        }
    }
}
