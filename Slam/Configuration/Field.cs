namespace Slam.Configuration
{
    /// <summary>
    /// Represents the configuration of a field that must exist inside a list or a content type.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Gets or sets the name of the field. This can be the internal name of a field, or a field's GUID identifier.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this field is required to be in the content type or the list.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets the SharePoint type of the field. This is required if the field does not already exist in the site, and is created automatically by slam.
        /// </summary>
        public string SharePointType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class.
        /// </summary>
        public Field()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class.
        /// </summary>
        /// <param name="name">The name of the field.</param>
        public Field(string name)
        {
            // Only the name is set here, so Required keeps its default of false and SharePointType
            // stays null until assigned; a field built this way is optional and has no type to
            // create it with.
            Name = name;
        }
    }
}
