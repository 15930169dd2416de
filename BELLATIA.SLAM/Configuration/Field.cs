/*
 * Holds one field's settings as a mutable object: a name, a Required flag and a SharePoint type
 * string, each kept in its own backing field.
 */
namespace BELLATIA.SLAM.Configuration
{
    public class Field
    {
        private string _name;
        private bool _required;
        private string _sharepointType;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }

        public string SharePointType
        {
            get { return _sharepointType; }
            set { _sharepointType = value; }
        }

        public Field() { }

        /// <summary>
        /// Sets only the name, so Required stays false and SharePointType stays null until
        /// assigned.
        /// </summary>
        public Field(string name) : this()
        {
            Name = name;
        }

    }
}
