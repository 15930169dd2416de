/*
 * Two plain data holders for hierarchy items: a child with a string ID and a name, and a parent
 * with the same pair plus two integers, Left and Right. Each property only stores and returns its
 * backing field.
 */
namespace BELLATIA.SLAM.Hierarchy
{
    public class HierarchyChildItem
    {
        /// <summary>
        /// Both strings stay null until their setters are called.
        /// </summary>
        private string _strListItemID;
        private string _strName;

        public string ListItemID
        {
            get { return _strListItemID; }
            set { _strListItemID = value; }
        }

        public string Name
        {
            get { return _strName; }
            set { _strName = value; }
        }
    }

    public class HierarchyParentItem
    {
        private string _strListItemID;
        private string _strName;
        /// <summary>
        /// These integers default to 0, and no relation between Left and Right is enforced.
        /// </summary>
        private int _intLeft;
        private int _intRight;

        public string ListItemID
        {
            get { return _strListItemID; }
            set { _strListItemID = value; }
        }

        public string Name
        {
            get { return _strName; }
            set { _strName = value; }
        }

        public int Left
        {
            get { return _intLeft; }
            set { _intLeft = value; }
        }

        public int Right
        {
            get { return _intRight; }
            set { _intRight = value; }
        }
    }
}
