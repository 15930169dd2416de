namespace Slam.Configuration
{
    /// <summary>
    /// A type profile declared in configuration: its name and the ITypeProfile class that creates it.
    /// </summary>
    public class CustomTypeProfile
    {
        private string _name;
        private string _assemblyQualifiedTypeName;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string AssemblyQualifiedTypeName
        {
            get { return _assemblyQualifiedTypeName; }
            set { _assemblyQualifiedTypeName = value; }
        }
    }
}
