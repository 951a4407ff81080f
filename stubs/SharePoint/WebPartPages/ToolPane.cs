// Stand-in for SharePoint: the tool pane that shows a web part's tool parts with OK / Apply / Cancel.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The tool pane: place it on a web part page (declaratively with <see cref="WebPartId"/>, the ID of a web part
    /// placed on the page, or in code with <see cref="WebPartToEdit"/>); it shows the tool parts of the web part's
    /// <see cref="WebPart.GetToolParts"/> and an OK, Apply and Cancel button that call ApplyChanges / SyncChanges /
    /// CancelChanges on them. Mono has no WebPartManager (no personalization): changes applied last for the request
    /// unless the page keeps them (<see cref="ChangesApplied"/>).
    /// </summary>
    public class ToolPane : WebControl, INamingContainer
    {
        private readonly List<ToolPart> toolParts = new List<ToolPart>();
        private WebPart webPartToEdit;

        /// <summary>Raised after OK / Apply wrote the tool parts' changes to the web part.</summary>
        public event EventHandler ChangesApplied;

        /// <summary>The ID of the web part to edit, looked up on the page when <see cref="WebPartToEdit"/> is not set.</summary>
        public string WebPartId { get; set; }

        /// <summary>The web part whose tool parts are shown.</summary>
        public WebPart WebPartToEdit
        {
            get
            {
                if (this.webPartToEdit == null && !string.IsNullOrEmpty(this.WebPartId) && this.Page != null)
                {
                    this.webPartToEdit = FindIn(this.Page, this.WebPartId);
                }

                return this.webPartToEdit;
            }

            set
            {
                this.webPartToEdit = value;
            }
        }

        /// <summary>The tool parts shown (after the child controls are created).</summary>
        public IList<ToolPart> ToolParts
        {
            get
            {
                this.EnsureChildControls();
                return this.toolParts.AsReadOnly();
            }
        }

        /// <summary>Creates the tool parts of the web part and the buttons.</summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.toolParts.Clear();
            WebPart webPart = this.WebPartToEdit;
            if (webPart == null)
            {
                return;
            }

            ToolPart[] parts = webPart.GetToolParts() ?? new ToolPart[0];
            int i = 0;
            foreach (ToolPart part in parts)
            {
                part.ID = "ToolPart" + (i++);
                part.ParentToolPane = this;
                part.WebPartToEdit = webPart;
                this.toolParts.Add(part);
                this.Controls.Add(part);
            }

            this.Controls.Add(MakeButton("OK", "OK", this.OnOk));
            this.Controls.Add(MakeButton("Apply", "Apply", this.OnApply));
            this.Controls.Add(MakeButton("Cancel", "Cancel", this.OnCancel));
        }

        /// <summary>Writes the web part's title, each tool part and the buttons.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();
            writer.Write("<div class=\"ms-ToolPane\" id=\"" + this.ClientID + "\">");
            WebPart webPart = this.WebPartToEdit;
            writer.Write("<div class=\"ms-ToolPaneTitle\">" + HttpUtility.HtmlEncode(webPart == null ? string.Empty : webPart.Title) + "</div>");
            foreach (ToolPart part in this.toolParts)
            {
                part.RenderControl(writer);
            }

            writer.Write("<div class=\"ms-ToolPaneFooter\">");
            foreach (Control control in this.Controls)
            {
                if (control is Button)
                {
                    control.RenderControl(writer);
                    writer.Write(" ");
                }
            }

            writer.Write("</div></div>");
        }

        private static Button MakeButton(string id, string text, EventHandler click)
        {
            Button button = new Button();
            button.ID = id;
            button.Text = text;
            button.CausesValidation = false;
            button.Click += click;
            return button;
        }

        private static WebPart FindIn(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is WebPart && child.ID == id)
                {
                    return (WebPart)child;
                }

                WebPart found = FindIn(child, id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private void Apply()
        {
            foreach (ToolPart part in this.toolParts)
            {
                part.ApplyChanges();
            }

            foreach (ToolPart part in this.toolParts)
            {
                part.SyncChanges();
            }

            if (this.ChangesApplied != null)
            {
                this.ChangesApplied(this, EventArgs.Empty);
            }
        }

        private void OnOk(object sender, EventArgs e)
        {
            this.Apply();
            this.Visible = false;
        }

        private void OnApply(object sender, EventArgs e)
        {
            this.Apply();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            foreach (ToolPart part in this.toolParts)
            {
                part.CancelChanges();
            }

            this.Visible = false;
        }
    }
}
