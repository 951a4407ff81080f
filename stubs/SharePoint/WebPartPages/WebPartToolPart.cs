// Stand-in for SharePoint: the tool part that edits a web part's basic properties.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>The basic properties of the web part: title, height and width, each in a text box.</summary>
    public class WebPartToolPart : ToolPart
    {
        private TextBox title;
        private TextBox height;
        private TextBox width;
        private Label error;

        /// <summary>Creates the tool part.</summary>
        public WebPartToolPart()
        {
            this.Title = "Appearance";
        }

        /// <summary>Writes title, height and width to the web part.</summary>
        public override void ApplyChanges()
        {
            this.EnsureChildControls();
            WebPart webPart = this.WebPartToEdit;
            if (webPart == null)
            {
                return;
            }

            webPart.Title = this.title.Text;
            try
            {
                webPart.Height = string.IsNullOrEmpty(this.height.Text) ? Unit.Empty : Unit.Parse(this.height.Text, System.Globalization.CultureInfo.InvariantCulture);
                webPart.Width = string.IsNullOrEmpty(this.width.Text) ? Unit.Empty : Unit.Parse(this.width.Text, System.Globalization.CultureInfo.InvariantCulture);
                this.error.Text = string.Empty;
            }
            catch (FormatException ex)
            {
                this.error.Text = ex.Message;
            }
        }

        /// <summary>Reads title, height and width from the web part.</summary>
        public override void SyncChanges()
        {
            this.EnsureChildControls();
            WebPart webPart = this.WebPartToEdit;
            if (webPart == null)
            {
                return;
            }

            this.title.Text = webPart.Title;
            this.height.Text = webPart.Height.IsEmpty ? string.Empty : webPart.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.width.Text = webPart.Width.IsEmpty ? string.Empty : webPart.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Creates the text boxes, filled from the web part on the first request.</summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.title = new TextBox { ID = "Title" };
            this.height = new TextBox { ID = "Height" };
            this.width = new TextBox { ID = "Width" };
            AddRow(this, "Title", this.title);
            AddRow(this, "Height", this.height);
            AddRow(this, "Width", this.width);
            this.error = new Label();
            this.error.CssClass = "ms-error";
            this.Controls.Add(this.error);
            if (this.Page == null || !this.Page.IsPostBack)
            {
                this.SyncChanges();
            }
        }

        /// <summary>Adds a line: the label over the editing control.</summary>
        internal static void AddRow(Control parent, string label, Control editor)
        {
            parent.Controls.Add(new LiteralControl("<div class=\"ms-TPInput\"><span class=\"ms-TPLabel\">" + System.Web.HttpUtility.HtmlEncode(label) + "</span><br />"));
            parent.Controls.Add(editor);
            parent.Controls.Add(new LiteralControl("</div>"));
        }
    }
}
