using System;

namespace Slam.Configuration
{
    /// <summary>
    /// Gives SLAM's configuration as sections, each made by the creator registered under its name.
    /// </summary>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Registers the creator that makes the named section from the loaded configuration.
        /// </summary>
        void RegisterSection(string name, Func<object, object> creator);

        /// <summary>
        /// Gets the named section, made by its registered creator.
        /// </summary>
        T GetSection<T>(string name);
    }
}
