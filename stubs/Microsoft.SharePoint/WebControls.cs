// Stand-in for SharePoint 2010's web controls (Microsoft.SharePoint.WebControls) and its mail
// utility (Microsoft.SharePoint.Utilities): the field control base with rendering templates from
// ~/_controltemplates/, the save button, the layouts page base and the encoded literal. Only the
// members that the program, its tests and the host example call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode
    {
        Invalid,
        Display,
        Edit,
        New
    }

    /// <summary>
    /// Holds the controls that a rendering template creates.
    /// </summary>
    public class TemplateContainer : Control, INamingContainer
    {
    }

    /// <summary>
    /// A named template declared in an .ascx file under ~/_controltemplates/.
    /// </summary>
    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(TemplateContainer))]
        public ITemplate Template { get; set; }
    }

    /// <summary>
    /// A control that edits or shows one field of the context's item.
    /// </summary>
    public class BaseFieldControl : Control, INamingContainer
    {
        private SPControlMode? _controlMode;
        private object _value;

        public string FieldName { get; set; }

        public SPContext ItemContext
        {
            get { return SPContext.Current; }
        }

        public SPControlMode ControlMode
        {
            get { return _controlMode ?? ItemContext.FormContext.FormMode; }
            set { _controlMode = value; }
        }

        public SPListItem Item
        {
            get { return ItemContext.ListItem; }
        }

        public SPWeb Web
        {
            get { return ItemContext.Web; }
        }

        public Guid ListId
        {
            get { return ItemContext.ListId; }
        }

        public SPField Field
        {
            get { return ItemContext.List.Fields.GetFieldByInternalName(FieldName); }
        }

        public object ItemFieldValue
        {
            get { return Item[FieldName]; }
        }

        public virtual object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        protected TemplateContainer TemplateContainer { get; private set; }

        protected virtual string DefaultTemplateName
        {
            get { return null; }
        }

        public virtual string DisplayTemplateName
        {
            get { return DefaultTemplateName; }
        }

        /// <summary>
        /// Registers the control with the form, so that SaveButton.SaveItem copies its value.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ItemContext.FormContext.FieldControlCollection.Add(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
        }

        /// <summary>
        /// Instantiates the rendering template named for the control mode into TemplateContainer.
        /// </summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            TemplateContainer = new TemplateContainer();
            Controls.Add(TemplateContainer);
            string name = ControlMode == SPControlMode.Display ? DisplayTemplateName : DefaultTemplateName;
            foreach (string file in Directory.GetFiles(Context.Server.MapPath("~/_controltemplates"), "*.ascx"))
            {
                Control templates = Page.LoadControl("~/_controltemplates/" + Path.GetFileName(file));
                RenderingTemplate template = templates.FindControl(name) as RenderingTemplate;
                if (template != null)
                {
                    template.Template.InstantiateIn(TemplateContainer);
                    return;
                }
            }
            throw new SPException("Rendering template not found: " + name);
        }
    }

    /// <summary>
    /// Saves the context's item: through the form's save handler when one is set, else SaveItem.
    /// </summary>
    public class SaveButton : Button
    {
        public SaveButton()
        {
            Text = "Save";
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            SPFormContext form = SPContext.Current.FormContext;
            if (form.OnSaveHandler != null)
            {
                form.OnSaveHandler(this, e);
            }
            else
            {
                SaveItem(SPContext.Current, false, "");
            }
        }

        /// <summary>
        /// Copies each field control's value into the item and updates it.
        /// </summary>
        public static bool SaveItem(SPContext itemContext, bool uploadMode, string checkInComment)
        {
            foreach (BaseFieldControl control in itemContext.FormContext.FieldControlCollection)
            {
                itemContext.ListItem[control.FieldName] = control.Value;
            }
            itemContext.ListItem.Update();
            return true;
        }
    }

    public class LayoutsPageBase : Page
    {
    }

    /// <summary>
    /// Renders its text HTML-encoded.
    /// </summary>
    public class EncodedLiteral : Literal
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(Text));
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// Mail "sent" by SendEmail; no mail leaves the machine.
        /// </summary>
        public static readonly List<MailMessage> Outbox = new List<MailMessage>();

        public static bool SendEmail(SPWeb web, bool appendHtmlTag, bool htmlEncode, string to, string subject, string htmlBody)
        {
            MailMessage mail = new MailMessage { Subject = subject, Body = htmlBody, IsBodyHtml = true };
            mail.To.Add(to);
            lock (Outbox)
            {
                Outbox.Add(mail);
            }
            return true;
        }
    }
}
