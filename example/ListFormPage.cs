/*
 * Serves an example list form: it opens the example site, picks the list from ?list= (Products by
 * default), runs any requested delete, then makes a SharePoint context for the chosen item and
 * mode current and builds the Title and SLAM ID controls under it. Handlers on the SLAM ID
 * control's save events append to the status text. Before rendering, the page writes a table of
 * the list's items with edit, display and delete links back to itself.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Slam.FieldTypes;

namespace Slam.Example
{
    /// <summary>
    /// A list form as SharePoint serves it: ?list=, ?mode=New|Edit|Display and ?id= pick the item;
    /// ?delete= deletes one. Below the form, the list's items.
    /// </summary>
    public class ListFormPage : Page
    {
        protected PlaceHolder formArea;
        protected Literal status;
        protected PlaceHolder itemsArea;

        private SPList _list;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPWeb web = ExampleSite.Open();
            _list = web.Lists[Request.QueryString["list"] ?? "Products"];
            // The delete runs before the form is built and before OnPreRender lists the items, so
            // the table already leaves out the deleted item. Only an SPException is caught, and
            // its message is shown HTML-encoded in status.
            if (Request.QueryString["delete"] != null)
            {
                try
                {
                    _list.GetItemById(int.Parse(Request.QueryString["delete"])).Delete();
                }
                catch (SPException ex)
                {
                    status.Text = HttpUtility.HtmlEncode(ex.Message);
                }
            }

            SPControlMode mode = (SPControlMode)Enum.Parse(typeof(SPControlMode), Request.QueryString["mode"] ?? "New");
            // Without ?id= the item id is 0, as for a new form. The context is made current before
            // the field controls are added, so the controls added after it work against this item
            // and mode.
            SPContext context = SPContext.GetContext(Context, int.Parse(Request.QueryString["id"] ?? "0"), _list.ID, web);
            context.FormContext.FormMode = mode;
            SPContext.Current = context;

            formArea.Controls.Add(Row("Title", new TitleField { ID = "title", FieldName = "Title" }));
            BaseFieldControl slamId = _list.Fields["SlamId"].FieldRenderingControl;
            // The ID is set before Row is called, because Row derives the row's ID from it:
            // "slamId" gives "slamIdRow".
            slamId.ID = "slamId";
            formArea.Controls.Add(Row("SLAM ID", slamId));
            if (mode != SPControlMode.Display)
            {
                formArea.Controls.Add(new SaveButton { ID = "save" });
            }

            SlamIdFieldControl control = SlamIdFieldControl.GetCurrent(this);
            // Both handlers append rather than assign, so status keeps any delete message and
            // shows each raised event in turn.
            control.PreSaveItem += (sender, args) => status.Text += "PreSaveItem raised. ";
            control.PostSaveItem += (sender, args) => status.Text += "PostSaveItem raised. ";
        }

        /// <summary>
        /// Places the field two containers deep: a row panel holding a cell.
        /// </summary>
        private static Control Row(string label, Control field)
        {
            Panel row = new Panel { ID = field.ID + "Row" };
            PlaceHolder cell = new PlaceHolder();
            row.Controls.Add(new LiteralControl(label + ": "));
            row.Controls.Add(cell);
            cell.Controls.Add(field);
            return row;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The title is URL-encoded for the links' query strings, while the cell values are
            // HTML-encoded.
            string list = HttpUtility.UrlEncode(_list.Title);
            itemsArea.Controls.Add(new LiteralControl("<table id=\"items\"><tr><th>ID</th><th>Title</th><th>SLAM ID</th><th></th></tr>"));
            foreach (SPListItem item in _list.Items)
            {
                itemsArea.Controls.Add(new LiteralControl(string.Format(
                    "<tr><td>{0}</td><td>{1}</td><td>{2}</td><td><a href=\"?list={3}&amp;mode=Edit&amp;id={0}\">Edit</a> <a href=\"?list={3}&amp;mode=Display&amp;id={0}\">Display</a> <a href=\"?list={3}&amp;delete={0}\">Delete</a></td></tr>",
                    item.ID, HttpUtility.HtmlEncode(item["Title"]), HttpUtility.HtmlEncode(item["SlamId"]), list)));
            }
            itemsArea.Controls.Add(new LiteralControl("</table>"));
        }
    }

    /// <summary>
    /// The Title field's control: a text box.
    /// </summary>
    public class TitleField : BaseFieldControl
    {
        private TextBox _box;

        public override object Value
        {
            get
            {
                // Builds the box first if Value is read before the child controls exist.
                EnsureChildControls();
                return _box.Text;
            }
        }

        protected override void CreateChildControls()
        {
            _box = new TextBox { ID = "value" };
            // Only the first request loads the item's value. On a postback the box keeps the text
            // that was posted.
            if (!Page.IsPostBack)
            {
                _box.Text = Convert.ToString(ItemFieldValue);
            }
            Controls.Add(_box);
        }
    }
}
