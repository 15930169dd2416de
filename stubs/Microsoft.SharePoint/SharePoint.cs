// Stand-in for the SharePoint 2010 server object model (Microsoft.SharePoint), which can't be had
// here: a plain in-memory farm of site collections, webs, lists, fields and items that raises item
// event receivers. It holds only the members that the program, its tests and the host example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A handle on a site collection of the process-wide farm; every handle shares its data.
    /// </summary>
    public class SPSite : IDisposable
    {
        private static readonly List<SPSite> Farm = new List<SPSite>();

        public Guid ID { get; private set; }
        public string Url { get; private set; }
        public SPWeb RootWeb { get; private set; }
        public SPWebCollection AllWebs { get; private set; }

        /// <summary>
        /// Opens the site collection at the URL, creating it the first time.
        /// </summary>
        public SPSite(string requestUrl)
        {
            string url = requestUrl.TrimEnd('/');
            lock (Farm)
            {
                SPSite stored = Farm.FirstOrDefault(s => string.Equals(s.Url, url, StringComparison.OrdinalIgnoreCase));
                // Unlike SharePoint, whose constructor throws FileNotFoundException when no site
                // collection exists at the URL, this stub creates one the first time a URL is
                // asked for. The URL is compared without its trailing slashes and ignoring case.
                if (stored == null)
                {
                    ID = Guid.NewGuid();
                    Url = url;
                    RootWeb = new SPWeb(this);
                    AllWebs = new SPWebCollection(RootWeb);
                    Farm.Add(this);
                    return;
                }
                CopyFrom(stored);
            }
        }

        public SPSite(Guid id)
        {
            lock (Farm)
            {
                SPSite stored = Farm.FirstOrDefault(s => s.ID == id);
                if (stored == null)
                {
                    throw new System.IO.FileNotFoundException("No site collection with ID " + id);
                }
                CopyFrom(stored);
            }
        }

        private void CopyFrom(SPSite stored)
        {
            ID = stored.ID;
            Url = stored.Url;
            RootWeb = stored.RootWeb;
            AllWebs = stored.AllWebs;
        }

        /// <summary>
        /// This does nothing in this stub, while SharePoint's Dispose releases the resources the
        /// site holds. Every handle shares the farm's data, so there is nothing to free.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWebCollection
    {
        private readonly SPWeb _rootWeb;

        internal SPWebCollection(SPWeb rootWeb)
        {
            _rootWeb = rootWeb;
        }

        public SPWeb this[Guid id]
        {
            get
            {
                // Only the root web can be found in this stub, since each site collection holds no
                // other web. In SharePoint, AllWebs also gives the subwebs of the site collection.
                if (id != _rootWeb.ID)
                {
                    throw new System.IO.FileNotFoundException("No web with ID " + id);
                }
                return _rootWeb;
            }
        }
    }

    public class SPWeb : IDisposable
    {
        private readonly Hashtable _allProperties = new Hashtable();

        internal SPWeb(SPSite site)
        {
            ID = Guid.NewGuid();
            Site = site;
            Lists = new SPListCollection(this);
        }

        public Guid ID { get; private set; }
        public SPSite Site { get; private set; }
        public SPListCollection Lists { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }

        public string Url
        {
            get { return Site.Url; }
        }

        public string ServerRelativeUrl
        {
            // This is always "/" in this stub, whatever the site collection's URL is. In
            // SharePoint it is the web's own path on the server, which is "/" only for a root web
            // at the server's root.
            get { return "/"; }
        }

        public Hashtable AllProperties
        {
            get { return _allProperties; }
        }

        /// <summary>
        /// The account the process runs as.
        /// </summary>
        public SPUser CurrentUser
        {
            // This is the account the process runs as. SharePoint gives the user who is signed in
            // for the request.
            get { return new SPUser(Environment.UserName); }
        }

        public void Dispose()
        {
        }
    }

    public class SPUser
    {
        internal SPUser(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }
    }

    public enum SPListTemplateType
    {
        GenericList = 100
    }

    public class SPListCollection
    {
        private readonly SPWeb _web;
        private readonly List<SPList> _lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            _web = web;
        }

        public SPList this[Guid id]
        {
            get { return Find(l => l.ID == id, id.ToString()); }
        }

        public SPList this[string title]
        {
            get { return Find(l => l.Title == title, title); }
        }

        /// <summary>
        /// Creates a list with a Title field and returns its ID.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            // The description and templateType arguments are ignored in this stub. SharePoint uses
            // them for the new list's description and for its template.
            SPList list = new SPList(_web, title);
            lock (_lists)
            {
                _lists.Add(list);
            }
            return list.ID;
        }

        private SPList Find(Func<SPList, bool> match, string name)
        {
            lock (_lists)
            {
                SPList list = _lists.FirstOrDefault(match);
                if (list == null)
                {
                    throw new ArgumentException("List does not exist: " + name);
                }
                return list;
            }
        }
    }

    public class SPList
    {
        internal readonly List<SPListItem.Data> StoredItems = new List<SPListItem.Data>();
        internal int LastId;

        internal SPList(SPWeb web, string title)
        {
            ID = Guid.NewGuid();
            ParentWeb = web;
            Title = title;
            Fields = new SPFieldCollection(this);
            // The new list has only this Title field. A SharePoint generic list also brings
            // built-in fields such as ID, Created and Modified.
            Fields.Add(new SPFieldText(Fields, "Text", "Title"));
            Items = new SPListItemCollection(this);
            ContentTypes = new SPContentTypeCollection(this);
            EventReceivers = new SPEventReceiverDefinitionCollection();
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPListItemCollection Items { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPEventReceiverDefinitionCollection EventReceivers { get; private set; }

        public SPListItem GetItemById(int id)
        {
            lock (StoredItems)
            {
                SPListItem.Data data = StoredItems.FirstOrDefault(d => d.Id == id);
                if (data == null)
                {
                    throw new ArgumentException("Item does not exist: " + id);
                }
                return new SPListItem(this, data);
            }
        }

        /// <summary>
        /// Creates each receiver registered for the event by name and calls it, unless events are
        /// switched off for this thread.
        /// </summary>
        internal void Raise(SPEventReceiverType eventType, SPItemEventProperties properties)
        {
            if (!SPEventReceiverBase.FiringEnabled)
            {
                return;
            }
            foreach (string className in EventReceivers.For(eventType))
            {
                SPItemEventReceiver receiver = (SPItemEventReceiver)Activator.CreateInstance(Type.GetType(className, true));
                switch (eventType)
                {
                    case SPEventReceiverType.ItemAdding: receiver.ItemAdding(properties); break;
                    case SPEventReceiverType.ItemAdded: receiver.ItemAdded(properties); break;
                    case SPEventReceiverType.ItemUpdating: receiver.ItemUpdating(properties); break;
                    case SPEventReceiverType.ItemUpdated: receiver.ItemUpdated(properties); break;
                    case SPEventReceiverType.ItemDeleting: receiver.ItemDeleting(properties); break;
                }
            }
        }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList _list;

        internal SPListItemCollection(SPList list)
        {
            _list = list;
        }

        public int Count
        {
            get { lock (_list.StoredItems) { return _list.StoredItems.Count; } }
        }

        /// <summary>
        /// Gives a new, unsaved item (ID 0).
        /// </summary>
        public SPListItem Add()
        {
            return new SPListItem(_list, null);
        }

        public IEnumerator<SPListItem> GetEnumerator()
        {
            lock (_list.StoredItems)
            {
                return _list.StoredItems.Select(d => new SPListItem(_list, d)).ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A handle on a list item: values set on it stay pending until Update saves them.
    /// </summary>
    public class SPListItem
    {
        internal class Data
        {
            public int Id;
            public Hashtable Values = new Hashtable();
            public Hashtable Properties = new Hashtable();
        }

        private Data _data;
        private readonly Hashtable _pending = new Hashtable();

        internal SPListItem(SPList list, Data data)
        {
            ParentList = list;
            _data = data;
            Properties = data == null ? new Hashtable() : new Hashtable(data.Properties);
        }

        public SPList ParentList { get; private set; }
        public Hashtable Properties { get; private set; }

        public int ID
        {
            get { return _data == null ? 0 : _data.Id; }
        }

        public SPFieldCollection Fields
        {
            get { return ParentList.Fields; }
        }

        public object this[string fieldName]
        {
            get { return _pending.ContainsKey(fieldName) ? _pending[fieldName] : _data == null ? null : _data.Values[fieldName]; }
            set { _pending[fieldName] = value; }
        }

        /// <summary>
        /// The list's content type whose ID the item's ContentTypeId names, or null.
        /// </summary>
        public SPContentType ContentType
        {
            get { return ParentList.ContentTypes.FirstOrDefault(ct => ct.Id == Convert.ToString(this["ContentTypeId"])); }
        }

        public void Update()
        {
            if (_data == null)
            {
                SPItemEventProperties adding = EventProperties(null);
                ParentList.Raise(SPEventReceiverType.ItemAdding, adding);
                ThrowIfCancelled(adding);
                lock (ParentList.StoredItems)
                {
                    _data = new Data { Id = ++ParentList.LastId };
                    ParentList.StoredItems.Add(_data);
                }
                Save();
                ParentList.Raise(SPEventReceiverType.ItemAdded, EventProperties(new SPListItem(ParentList, _data)));
            }
            else
            {
                SystemUpdate(true);
            }
        }

        /// <summary>
        /// Saves a stored item, raising the updating events.
        /// </summary>
        public void SystemUpdate(bool incrementListItemVersion)
        {
            SPItemEventProperties updating = EventProperties(new SPListItem(ParentList, _data));
            ParentList.Raise(SPEventReceiverType.ItemUpdating, updating);
            ThrowIfCancelled(updating);
            Save();
            ParentList.Raise(SPEventReceiverType.ItemUpdated, EventProperties(new SPListItem(ParentList, _data)));
        }

        /// <summary>
        /// Deletes the item unless an ItemDeleting receiver cancels.
        /// </summary>
        public void Delete()
        {
            SPItemEventProperties deleting = EventProperties(this);
            ParentList.Raise(SPEventReceiverType.ItemDeleting, deleting);
            ThrowIfCancelled(deleting);
            if (!deleting.Cancel)
            {
                lock (ParentList.StoredItems)
                {
                    ParentList.StoredItems.Remove(_data);
                }
            }
        }

        private SPItemEventProperties EventProperties(SPListItem listItem)
        {
            SPItemEventProperties properties = new SPItemEventProperties(ParentList, listItem);
            foreach (DictionaryEntry entry in _pending)
            {
                properties.AfterProperties[entry.Key] = entry.Value;
            }
            return properties;
        }

        private static void ThrowIfCancelled(SPItemEventProperties properties)
        {
            if (properties.Cancel && properties.Status == SPEventReceiverStatus.CancelWithError)
            {
                throw new SPException(properties.ErrorMessage);
            }
        }

        private void Save()
        {
            lock (ParentList.StoredItems)
            {
                foreach (DictionaryEntry entry in _pending)
                {
                    _data.Values[entry.Key] = entry.Value;
                }
                _pending.Clear();
                _data.Properties = new Hashtable(Properties);
            }
        }
    }

    public class SPContentTypeCollection : List<SPContentType>
    {
        internal SPContentTypeCollection(SPList list)
        {
            List = list;
        }

        internal SPList List { get; private set; }
    }

    public class SPContentType
    {
        public SPContentType(string contentTypeId, SPContentTypeCollection contentTypes, string name)
        {
            Id = contentTypeId;
            Name = name;
            ParentWeb = contentTypes.List.ParentWeb;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public SPWeb ParentWeb { get; private set; }
    }

    public enum SPAddFieldOptions
    {
        Default
    }

    public class SPFieldCollection
    {
        private readonly List<SPField> _fields = new List<SPField>();

        internal SPFieldCollection(SPList list)
        {
            List = list;
        }

        public SPList List { get; private set; }

        /// <summary>
        /// Finds a field by internal name or title; throws when there is none.
        /// </summary>
        public SPField this[string name]
        {
            get
            {
                SPField field = _fields.FirstOrDefault(f => f.InternalName == name || f.Title == name);
                if (field == null)
                {
                    throw new ArgumentException("Field does not exist: " + name);
                }
                return field;
            }
        }

        public bool ContainsField(string name)
        {
            return _fields.Any(f => f.InternalName == name || f.Title == name);
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            return this[internalName];
        }

        /// <summary>
        /// Adds the field to the list, calls its OnAdded and returns its internal name.
        /// </summary>
        public string Add(SPField field)
        {
            _fields.Add(field);
            field.OnAdded(SPAddFieldOptions.Default);
            return field.InternalName;
        }
    }

    /// <summary>
    /// A field whose schema is an XML element; the field object is its stored definition.
    /// </summary>
    public class SPField
    {
        private readonly XmlElement _node;

        public SPField(SPFieldCollection fields, string fieldName)
            : this(fields, "Text", fieldName)
        {
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            _node = new XmlDocument().CreateElement("Field");
            _node.SetAttribute("Type", typeName);
            _node.SetAttribute("Name", displayName);
            _node.SetAttribute("DisplayName", displayName);
        }

        internal XmlElement Node
        {
            get { return _node; }
        }

        public string InternalName
        {
            get { return _node.GetAttribute("Name"); }
        }

        public string Title
        {
            get { return _node.GetAttribute("DisplayName"); }
        }

        public string SchemaXml
        {
            get { return _node.OuterXml; }
        }

        public bool? ShowInViewForms
        {
            get { return _node.HasAttribute("ShowInViewForms") ? bool.Parse(_node.GetAttribute("ShowInViewForms")) : (bool?)null; }
            set { SetFieldAttributeValue("ShowInViewForms", value.HasValue ? value.Value.ToString().ToUpperInvariant() : null); }
        }

        public virtual BaseFieldControl FieldRenderingControl
        {
            // This gives null in this stub, for every field type. SharePoint returns the rendering
            // control for the field's type, for example a text box control for a text field.
            get { return null; }
        }

        /// <summary>
        /// The plain attribute's value, or null when it is absent.
        /// </summary>
        internal string GetFieldAttributeValue(string attributeName)
        {
            return _node.HasAttribute(attributeName) ? _node.GetAttribute(attributeName) : null;
        }

        internal void SetFieldAttributeValue(string attributeName, string value)
        {
            if (value == null)
            {
                _node.RemoveAttribute(attributeName);
            }
            else
            {
                _node.SetAttribute(attributeName, value);
            }
        }

        public virtual void OnAdded(SPAddFieldOptions op)
        {
        }

        /// <summary>
        /// The field object is the stored definition, so there is nothing more to save.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldText(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }
    }

    public enum SPEventReceiverType
    {
        ItemAdding = 1,
        ItemUpdating = 2,
        ItemDeleting = 3,
        ItemAdded = 10001,
        ItemUpdated = 10002
    }

    public class SPEventReceiverDefinitionCollection
    {
        private readonly List<KeyValuePair<SPEventReceiverType, string>> _receivers = new List<KeyValuePair<SPEventReceiverType, string>>();

        internal SPEventReceiverDefinitionCollection()
        {
        }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            _receivers.Add(new KeyValuePair<SPEventReceiverType, string>(receiverType, className + ", " + assembly));
        }

        internal IEnumerable<string> For(SPEventReceiverType receiverType)
        {
            return _receivers.Where(r => r.Key == receiverType).Select(r => r.Value).ToList();
        }
    }

    public enum SPEventReceiverStatus
    {
        Continue,
        CancelNoError,
        CancelWithError
    }

    public class SPItemEventDataCollection : Hashtable
    {
    }

    public class SPItemEventProperties
    {
        private readonly SPList _list;

        internal SPItemEventProperties(SPList list, SPListItem listItem)
        {
            _list = list;
            ListItem = listItem;
            AfterProperties = new SPItemEventDataCollection();
            UserLoginName = list.ParentWeb.CurrentUser.LoginName;
        }

        public Guid ListId
        {
            get { return _list.ID; }
        }

        public SPListItem ListItem { get; private set; }
        public SPItemEventDataCollection AfterProperties { get; private set; }
        public string UserLoginName { get; private set; }
        public bool Cancel { get; set; }
        public SPEventReceiverStatus Status { get; set; }
        public string ErrorMessage { get; set; }

        public SPWeb OpenWeb()
        {
            return _list.ParentWeb;
        }
    }

    public class SPEventReceiverBase
    {
        [ThreadStatic]
        private static bool _firingDisabled;

        internal static bool FiringEnabled
        {
            get { return !_firingDisabled; }
        }

        /// <summary>
        /// Switches event raising on or off for the current thread.
        /// </summary>
        public bool EventFiringEnabled
        {
            get { return !_firingDisabled; }
            set { _firingDisabled = !value; }
        }
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
    }

    public class SPException : Exception
    {
        public SPException(string message)
            : base(message)
        {
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// The stand-in has no rights to raise: the code simply runs.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    /// <summary>
    /// The request's site, list, item and form, as the host sets them.
    /// </summary>
    public class SPContext
    {
        private static SPContext _current;

        /// <summary>
        /// Per request in a web host, else process-wide.
        /// </summary>
        public static SPContext Current
        {
            get { return HttpContext.Current != null ? (SPContext)HttpContext.Current.Items[typeof(SPContext)] : _current; }
            // SharePoint exposes Current as read-only and builds it from the request. This stub
            // lets the host set it, and stores it in the request's Items under the SPContext type
            // key when a request is under way.
            set
            {
                if (HttpContext.Current != null)
                {
                    HttpContext.Current.Items[typeof(SPContext)] = value;
                }
                else
                {
                    _current = value;
                }
            }
        }

        /// <summary>
        /// A context for the item (a new one when itemId is 0) of the list in the web.
        /// </summary>
        public static SPContext GetContext(HttpContext context, int itemId, Guid listId, SPWeb web)
        {
            SPList list = web.Lists[listId];
            return new SPContext
            {
                Web = web,
                List = list,
                ListItem = itemId == 0 ? list.Items.Add() : list.GetItemById(itemId),
                FormContext = new SPFormContext()
            };
        }

        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
        public SPListItem ListItem { get; private set; }
        public SPFormContext FormContext { get; private set; }

        public SPSite Site
        {
            get { return Web.Site; }
        }

        public Guid ListId
        {
            get { return List.ID; }
        }
    }

    public class SPFormContext
    {
        internal readonly List<BaseFieldControl> FieldControlCollection = new List<BaseFieldControl>();

        public SPControlMode FormMode { get; set; }
        public EventHandler OnSaveHandler { get; set; }

        internal bool UploadMode
        {
            get { return false; }
        }
    }
}
