// Stand-in for SharePoint: a toolbar button that opens a menu of links.
namespace Microsoft.SharePoint.WebControls
{
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>Which side of the button the menu opens to.</summary>
    public enum MenuAlignment
    {
        /// <summary>The menu's left edge is under the button's left edge.</summary>
        Left,

        /// <summary>The menu's right edge is under the button's right edge.</summary>
        Right,
    }

    /// <summary>
    /// A menu button: the text of <see cref="MenuControl"/>, which shows or hides (on click) a list of links
    /// added with <see cref="AddMenuItem"/> and <see cref="AddMenuItemSeparator"/>.
    /// </summary>
    public class ToolBarMenuButton : WebControl
    {
        private readonly List<ToolBarMenuItem> items = new List<ToolBarMenuItem>();
        private readonly ToolBarMenuControl menuControl = new ToolBarMenuControl();

        /// <summary>The button part of the menu: its ID, text and text class.</summary>
        public ToolBarMenuControl MenuControl
        {
            get { return this.menuControl; }
        }

        /// <summary>Whether the menu lines up with the button's parent (kept; the list opens under the button).</summary>
        public bool AlignToParent { get; set; }

        /// <summary>Which side the menu opens to.</summary>
        public MenuAlignment MenuAlignment { get; set; }

        /// <summary>The items added, in order (a separator is an item with <see cref="ToolBarMenuItem.IsSeparator"/>).</summary>
        public IList<ToolBarMenuItem> MenuItems
        {
            get { return this.items.AsReadOnly(); }
        }

        /// <summary>Adds a link: its id, text, image (may be empty), description (the tool tip), the URL it opens and the script run on click.</summary>
        public void AddMenuItem(string id, string text, string imageUrl, string description, string navigateUrl, string onClickScript)
        {
            this.items.Add(new ToolBarMenuItem
            {
                Id = id,
                Text = text,
                ImageUrl = imageUrl,
                Description = description,
                NavigateUrl = navigateUrl,
                ClientOnClickScript = onClickScript,
            });
        }

        /// <summary>Adds a separator line.</summary>
        public void AddMenuItemSeparator()
        {
            this.items.Add(new ToolBarMenuItem { IsSeparator = true });
        }

        /// <summary>Writes the button and the (hidden) list of links.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            string menuId = this.ClientID + "_" + (this.menuControl.ID ?? "Menu");
            string listId = menuId + "_items";
            writer.Write("<span class=\"ms-menubutton\" id=\"" + this.ClientID + "\" style=\"position:relative;display:inline-block\">");
            writer.Write("<a href=\"#\" id=\"" + menuId + "\" class=\"" + HttpUtility.HtmlAttributeEncode(this.menuControl.TextCssClass ?? string.Empty) + "\"");
            writer.Write(" onclick=\"var m=document.getElementById('" + listId + "');m.style.display=m.style.display=='none'?'block':'none';return false;\">");
            writer.Write(HttpUtility.HtmlEncode(this.menuControl.Text ?? string.Empty) + " &#9660;</a>");
            writer.Write("<ul class=\"ms-MenuUI\" id=\"" + listId + "\" style=\"display:none;position:absolute;z-index:100;list-style:none;margin:0;padding:2px;background:#fff;border:1px solid #ccc;"
                + (this.MenuAlignment == MenuAlignment.Right ? "right:0" : "left:0") + "\">");
            foreach (ToolBarMenuItem item in this.items)
            {
                if (item.IsSeparator)
                {
                    writer.Write("<li class=\"ms-MenuUISeparator\"><hr /></li>");
                    continue;
                }

                writer.Write("<li class=\"ms-MenuUIItem\"><a id=\"" + HttpUtility.HtmlAttributeEncode(this.ClientID + "_" + item.Id) + "\"");
                writer.Write(" href=\"" + HttpUtility.HtmlAttributeEncode(string.IsNullOrEmpty(item.NavigateUrl) ? "#" : item.NavigateUrl) + "\"");
                if (!string.IsNullOrEmpty(item.Description))
                {
                    writer.Write(" title=\"" + HttpUtility.HtmlAttributeEncode(item.Description) + "\"");
                }

                if (!string.IsNullOrEmpty(item.ClientOnClickScript))
                {
                    writer.Write(" onclick=\"" + HttpUtility.HtmlAttributeEncode(item.ClientOnClickScript) + (string.IsNullOrEmpty(item.NavigateUrl) ? ";return false;" : string.Empty) + "\"");
                }

                writer.Write(">");
                if (!string.IsNullOrEmpty(item.ImageUrl))
                {
                    writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(item.ImageUrl) + "\" alt=\"\" /> ");
                }

                writer.Write(HttpUtility.HtmlEncode(item.Text ?? string.Empty) + "</a></li>");
            }

            writer.Write("</ul></span>");
        }
    }

    /// <summary>The button part of a <see cref="ToolBarMenuButton"/>.</summary>
    public class ToolBarMenuControl
    {
        /// <summary>The button's ID (part of its client id).</summary>
        public string ID { get; set; }

        /// <summary>The button's text.</summary>
        public string Text { get; set; }

        /// <summary>The CSS class of the button's text.</summary>
        public string TextCssClass { get; set; }
    }

    /// <summary>One link (or separator) of a <see cref="ToolBarMenuButton"/>.</summary>
    public class ToolBarMenuItem
    {
        /// <summary>The item's id.</summary>
        public string Id { get; set; }

        /// <summary>The link text.</summary>
        public string Text { get; set; }

        /// <summary>The image shown before the text, or empty.</summary>
        public string ImageUrl { get; set; }

        /// <summary>The tool tip.</summary>
        public string Description { get; set; }

        /// <summary>The URL the link opens, or empty.</summary>
        public string NavigateUrl { get; set; }

        /// <summary>The script run on click, or empty.</summary>
        public string ClientOnClickScript { get; set; }

        /// <summary>Whether the item is a separator line.</summary>
        public bool IsSeparator { get; set; }
    }
}
