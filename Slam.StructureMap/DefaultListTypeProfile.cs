using StructureMap;

namespace Slam.StructureMap
{
    /// <summary>
    /// The profile of configured lists without a TypeProfile: SLAMRegistry's defaults.
    /// </summary>
    public class DefaultListTypeProfile : ITypeProfile
    {
        public void CreateProfile(Registry registry, string profileName)
        {
            registry.Profile(profileName, profile => { });
        }
    }
}
