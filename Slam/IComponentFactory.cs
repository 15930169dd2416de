namespace Slam
{
    /// <summary>
    /// Resolves SLAM's components, globally or by the type profile of a configured list or
    /// content type.
    /// </summary>
    public interface IComponentFactory
    {
        T GetInstance<T>();

        T GetInstance<T>(string siteCollectionUrl);

        T GetInstance<T>(string siteCollection, string site, string typeName);

        T GetInstance<T>(string siteCollection, string site, string id, string typeName);

        void ResetContainer();
    }
}
