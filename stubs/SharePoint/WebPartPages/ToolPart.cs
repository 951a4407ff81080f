// Stand-in for SharePoint: a section of the tool pane that edits a web part.
namespace Microsoft.SharePoint.WebPartPages
{
    using System.Globalization;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>A section of the tool pane: a title over the section's contents (<see cref="RenderToolPart"/>).</summary>
    public abstract class ToolPart : WebControl, INamingContainer
    {
        private string userError;

        /// <summary>Creates the tool part.</summary>
        protected ToolPart()
        {
        }

        /// <summary>The title shown over the tool part.</summary>
        public string Title { get; set; }

        /// <summary>The tool pane that shows this tool part (set by the tool pane).</summary>
        public ToolPane ParentToolPane { get; internal set; }

        /// <summary>The web part this tool part edits (set by the tool pane).</summary>
        public WebPart WebPartToEdit { get; internal set; }

        /// <summary>Writes the tool part's changes to <see cref="WebPartToEdit"/> (OK / Apply).</summary>
        public virtual void ApplyChanges()
        {
        }

        /// <summary>Reads <see cref="WebPartToEdit"/> back into the tool part after changes were applied.</summary>
        public virtual void SyncChanges()
        {
        }

        /// <summary>Drops the tool part's changes (Cancel).</summary>
        public virtual void CancelChanges()
        {
        }

        /// <summary>Creates the child controls; a <see cref="WebPartPageUserException"/> they throw is shown in place of the tool part.</summary>
        protected override void EnsureChildControls()
        {
            try
            {
                base.EnsureChildControls();
            }
            catch (WebPartPageUserException ex)
            {
                this.userError = ex.Message;
            }
        }

        /// <summary>Writes the title, then the contents (or the message of a <see cref="WebPartPageUserException"/>).</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();
            string contents = null;
            if (this.userError == null)
            {
                try
                {
                    using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
                    {
                        using (HtmlTextWriter partWriter = new HtmlTextWriter(text))
                        {
                            this.RenderToolPart(partWriter);
                        }

                        contents = text.ToString();
                    }
                }
                catch (WebPartPageUserException ex)
                {
                    this.userError = ex.Message;
                }
            }

            writer.Write("<div class=\"ms-ToolPartSpacing\" id=\"" + this.ClientID + "\">");
            writer.Write("<div class=\"ms-TPHeader\">" + HttpUtility.HtmlEncode(this.Title ?? string.Empty) + "</div>");
            writer.Write("<div class=\"ms-TPBody\">");
            writer.Write(this.userError == null ? contents : "<span class=\"ms-error\">" + HttpUtility.HtmlEncode(this.userError) + "</span>");
            writer.Write("</div></div>");
        }

        /// <summary>Writes the tool part's contents; the default writes its child controls.</summary>
        protected virtual void RenderToolPart(HtmlTextWriter output)
        {
            this.RenderChildren(output);
        }
    }
}
