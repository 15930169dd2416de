/*
 * Renders and saves the SLAM ID field on SharePoint list forms. When the field generates its
 * value, the control asks a scratch item of the same content type for a unique ID on the first
 * request and keeps it in ViewState across postbacks; otherwise it offers a text box for entry or
 * shows the stored value. If the item's configured type wants synchronous updates, OnInit installs
 * SaveItem as the form's save handler. SaveItem flags the item, saves it through the standard save
 * button logic, then runs SlamUpdate itself, raising PreSaveItem and PostSaveItem around the save.
 * Each instance registers itself in Page.Items so GetCurrent can find it.
 */
namespace Slam.FieldTypes
{
    using System;
    using System.Reflection;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Slam;
    using Slam.SharePoint;
    using Slam.Configuration;

    public class SlamIdFieldControl : BaseFieldControl
    {
        protected RenderingTemplate SLAMIDFieldControl;
        protected Literal ltSlamId;
        protected TextBox txtSlamId;
        private static readonly object EventPreSaveItem = new object();
        private static readonly object EventPostSaveItem = new object();
        private bool _generateValue;
        public bool GenerateValue
        {
            get
            {
                return _generateValue;
            }
            set
            {
                _generateValue = value;
            }
        }
        private bool _showInForms;
        public bool ShowInForms
        {
            get
            {
                return _showInForms;
            } 
            set
            {
                _showInForms = value;
            }
        }
        /// <summary>
        /// The text box supplies the value in every mode; when the ID is generated it stays hidden
        /// but holds the text copied from the literal in CreateChildControls.
        /// </summary>
        public override object Value
        {
            get
            {
                this.EnsureChildControls();
                return this.txtSlamId.Text;
            }
        }
        /// <summary>
        /// Form and display modes share this rendering template, which must hold a Literal with ID
        /// ltSlamId and a TextBox with ID txtSlamId.
        /// </summary>
        protected override string DefaultTemplateName
        {
            get
            {
                return "SLAMIDFieldControl";
            }
        }
        public override string DisplayTemplateName
        {
            get
            {
                return "SLAMIDFieldControl";
            }
        }

        protected override void CreateChildControls()
        {
            if (Field != null)
            {
                base.CreateChildControls();
                ltSlamId = (Literal)TemplateContainer.FindControl("ltSlamId");
                txtSlamId = (TextBox)TemplateContainer.FindControl("txtSlamId");

                if (ltSlamId != null && txtSlamId != null)
                {
                    // The text box starts hidden; only the manual-entry branch below shows it.
                    txtSlamId.Visible = false;
                    // A new form, or an item with no stored ID, gets a generated value; an
                    // existing ID is shown read-only in the literal.
                    if (GenerateValue && (ControlMode == SPControlMode.New || ItemFieldValue == null))
                    {
                        object value = "";
                        // The ID is generated once on the first request and kept in ViewState, so
                        // a postback shows the same ID instead of asking for a new one.
                        if (!Page.IsPostBack)
                        {
                            SPSecurity.CodeToRunElevated elevated = () =>
                                {
                                    using (SPSite site = new SPSite(Web.Site.ID))
                                    {
                                        using (SPWeb web = site.AllWebs[Web.ID])
                                        {
                                            SPList list = web.Lists[ListId];
                                            // The added item is a scratch object that carries only
                                            // the form item's content type, so GetUniqueId works
                                            // out an ID for that type.
                                            SPListItem curitem = list.Items.Add();
                                            curitem["ContentTypeId"] = Item["ContentTypeId"];
                                            value = curitem.GetUniqueId(true, true);
                                        }
                                    }
                                };

                            // Call the RunWithElevatedPrivileges method.
                            SPSecurity.RunWithElevatedPrivileges(elevated);
                            this.ViewState["FieldValue"] = value;
                        }
                        else
                        {
                            value = this.ViewState["FieldValue"];
                        }
                        ltSlamId.Text = value.ToString();
                    }
                    else if (!GenerateValue && (ControlMode == SPControlMode.New || ItemFieldValue == null))
                    {
                        // Without generation the user types the ID, so the literal is hidden and
                        // the text box is shown.
                        ltSlamId.Visible = false;
                        txtSlamId.Visible = true;
                    }
                    else if (ItemFieldValue != null)
                    {
                        ltSlamId.Text = Convert.ToString(ItemFieldValue);
                    }
                }

                // On postbacks with manual entry the text box keeps what the user typed; a
                // generated ID is always copied in so that Value returns it.
                if (!Page.IsPostBack || GenerateValue)
                {
                    txtSlamId.Text = ltSlamId.Text;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            ConfiguredType type = null;
            // The delegate is only defined here; it runs after base.OnInit and resolves the SLAM
            // configured type from a scratch item with the form item's content type.
            SPSecurity.CodeToRunElevated elevated = () =>
                {
                    using (SPSite site = new SPSite(Web.Site.ID))
                    {
                        using (SPWeb web = site.AllWebs[Web.ID])
                        {
                            SPList list = web.Lists[ListId];
                            SPListItem curitem = list.Items.Add();
                            curitem["ContentTypeId"] = Item["ContentTypeId"];
                            type = curitem.GetSlamConfiguredType();
                        }
                    }
                };


            base.OnInit(e);

            SPSecurity.RunWithElevatedPrivileges(elevated);
            if (type != null)
            {
                // The save handler is taken over only on new and edit forms whose type asks for
                // synchronous updates, and only if no handler is set yet, so an existing save
                // handler stays in place.
                if (type.SynchronousUpdates && (SPContext.Current.FormContext.FormMode == SPControlMode.New || SPContext.Current.FormContext.FormMode == SPControlMode.Edit))
                {
                    if (SPContext.Current.FormContext.OnSaveHandler == null)
                    {
                        SPContext.Current.FormContext.OnSaveHandler = new EventHandler(SaveItem);
                    }
                }
                
            }
            if (this.Page != null)
            {
                // The control is stored under its type key so GetCurrent can fetch it without
                // walking the control tree; with several such controls on a page, the last one
                // initialised is kept.
                this.Page.Items[typeof(SlamIdFieldControl)] = this;
            }
        }

        public static SlamIdFieldControl GetCurrent(Page page)
        {
            SlamIdFieldControl control = null;

            // GetCurrent returns null when no control is registered and none is found under
            // page.Form.
            if (page.Items[typeof(SlamIdFieldControl)] != null)
            {
                // Check the store
                control = (SlamIdFieldControl)page.Items[typeof(SlamIdFieldControl)];
            }
            else
            {
                // Else do a simple traverse of the control tree with a shallow depth search
                control = FindSlamIdFieldControl(page.Form);
            }
            return control;
        }

        /// <summary>
        /// The search is depth-first through every level of nesting and returns the first
        /// SlamIdFieldControl it meets, checking each child before descending into it.
        /// </summary>
        private static SlamIdFieldControl FindSlamIdFieldControl(Control control)
        {
            SlamIdFieldControl found = null;
            foreach (Control child in control.Controls)
            {
                if (child is SlamIdFieldControl)
                {
                    found = child as SlamIdFieldControl;
                    break;
                }
                if (child.Controls.Count > 0)
                {
                    found = FindSlamIdFieldControl(child);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            return found;
        }


        protected override void OnLoad(EventArgs e)
        {
            // The grandparent container is made visible while base.OnLoad runs, then its
            // visibility is set from ShowInForms.
            Parent.Parent.Visible = true;
            base.OnLoad(e);
            Parent.Parent.Visible = this.ShowInForms;
        }

        protected void SaveItem(object sender, EventArgs e)
        {
            SPContext.Current.Web.AllowUnsafeUpdates = true;
            // The flag is set before the save so the ItemAdded or ItemUpdated receiver sees it and
            // skips its own SlamUpdate, which this method runs after the save instead.
            SPContext.Current.ListItem.Properties["SLAMSynchronousUpdate"] = true;
            

            this.OnPreSaveItem(e);

            Type t = typeof(SPFormContext);
            // UploadMode is a non-public property of SPFormContext, read by reflection and passed
            // on to SaveButton.SaveItem.
            PropertyInfo pi = t.GetProperty("UploadMode", BindingFlags.NonPublic | BindingFlags.Instance);
            bool upload = (bool)pi.GetValue(this.ItemContext.FormContext, null);
            // The check-in comment comes from the query string, or is an empty string when that is
            // absent.
            bool saveResult = SaveButton.SaveItem(SPContext.Current, upload, Page.Request.QueryString["CheckInComment"] ?? "");

            SPListItem item = SPContext.Current.ListItem;


            if (saveResult)
            {
                // New forms pass true as the last argument and edit forms false, the same split
                // the receivers use for ItemAdded and ItemUpdated.
                if (this.ControlMode == SPControlMode.New)
                {
                    item.SlamUpdate(true, false, false, SPContext.Current.Web.CurrentUser.LoginName, true);
                }
                else
                {
                    item.SlamUpdate(true, false, false, SPContext.Current.Web.CurrentUser.LoginName, false);
                }
                                
                this.OnPostSaveItem(e);
            }
            else
            {
                // A failed save throws instead of returning, so PostSaveItem is raised only after
                // a successful save and SLAM update.
                throw new SPException("SaveButton.SaveItem failed");
            }
        }

        public event EventHandler PreSaveItem
        {
            add
            {
                // Handlers go into the control's EventHandlerList keyed by the static objects, and
                // OnPreSaveItem and OnPostSaveItem look them up by the same keys.
                base.Events.AddHandler(EventPreSaveItem, value);
            }
            remove
            {
                base.Events.RemoveHandler(EventPreSaveItem, value);
            }
        }

        protected virtual void OnPreSaveItem(EventArgs e)
        {
            EventHandler evt = (EventHandler)base.Events[EventPreSaveItem];
            if (evt != null)
            {
                evt(this, e);
            }
        }

        public event EventHandler PostSaveItem
        {
            add
            {
                base.Events.AddHandler(EventPostSaveItem, value);
            }
            remove
            {
                base.Events.RemoveHandler(EventPostSaveItem, value);
            }
        }

        protected virtual void OnPostSaveItem(EventArgs e)
        {
            EventHandler evt = (EventHandler)base.Events[EventPostSaveItem];
            if (evt != null)
            {
                evt(this, e);
            }
        }
    }
}
