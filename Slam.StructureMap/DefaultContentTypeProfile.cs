using StructureMap;

namespace Slam.StructureMap
{
    /// <summary>
    /// The profile of configured content types without a TypeProfile: SLAMRegistry's defaults.
    /// </summary>
    public class DefaultContentTypeProfile : ITypeProfile
    {
        public void CreateProfile(Registry registry, string profileName)
        {
            registry.Profile(profileName, profile => { });
        }
    }
}
