using StructureMap;

namespace Slam.StructureMap
{
    /// <summary>
    /// Declares a named profile of component registrations in the registry.
    /// </summary>
    public interface ITypeProfile
    {
        void CreateProfile(Registry registry, string profileName);
    }
}
