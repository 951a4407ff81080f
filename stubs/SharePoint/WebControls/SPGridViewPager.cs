// Stand-in for SharePoint: the previous / next pager of an SPGridView.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// A pager for the grid view named by <see cref="GridViewId"/> (a sibling control): "&lt; Previous" and
    /// "Next &gt;" links that post back, move the grid's PageIndex and raise <see cref="ClickPrevious"/> /
    /// <see cref="ClickNext"/> (whose handlers bind the grid again). Drawn only when the grid pages and has more than one page;
    /// the grid's own pager row is hidden.
    /// </summary>
    public class SPGridViewPager : WebControl, IPostBackEventHandler
    {
        /// <summary>The ID of the grid view to page.</summary>
        public string GridViewId { get; set; }

        /// <summary>Raised after "Next" moved the grid to the next page.</summary>
        public event EventHandler ClickNext;

        /// <summary>Raised after "Previous" moved the grid to the previous page.</summary>
        public event EventHandler ClickPrevious;

        /// <summary>The grid view paged, or null.</summary>
        public GridView GridViewControl
        {
            get
            {
                if (string.IsNullOrEmpty(this.GridViewId))
                {
                    return null;
                }

                Control container = this.NamingContainer ?? this.Page;
                return (container == null ? null : container.FindControl(this.GridViewId) as GridView)
                    ?? (this.Page == null ? null : this.Page.FindControl(this.GridViewId) as GridView);
            }
        }

        /// <summary>Hides the grid's own pager row: this pager pages it.</summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            GridView grid = this.GridViewControl;
            if (grid != null)
            {
                grid.PagerSettings.Visible = false;
            }
        }

        /// <summary>Moves the grid's page and raises the matching event ("prev" / "next").</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            GridView grid = this.GridViewControl;
            if (eventArgument == "next")
            {
                if (grid != null)
                {
                    grid.PageIndex = grid.PageIndex + 1;
                }

                if (this.ClickNext != null)
                {
                    this.ClickNext(this, EventArgs.Empty);
                }
            }
            else if (eventArgument == "prev")
            {
                if (grid != null && grid.PageIndex > 0)
                {
                    grid.PageIndex = grid.PageIndex - 1;
                }

                if (this.ClickPrevious != null)
                {
                    this.ClickPrevious(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Writes the links (nothing when the grid has a single page).</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            GridView grid = this.GridViewControl;
            if (grid == null || !grid.AllowPaging || grid.PageCount <= 1)
            {
                return;
            }

            writer.Write("<table class=\"ms-bottompaging\" id=\"" + this.ClientID + "\"><tr><td class=\"ms-paging\">");
            if (grid.PageIndex > 0)
            {
                writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(this.Page.ClientScript.GetPostBackClientHyperlink(this, "prev", true)) + "\">&lt; Previous</a> ");
            }

            writer.Write(string.Format(CultureInfo.InvariantCulture, "{0} / {1}", grid.PageIndex + 1, grid.PageCount));
            if (grid.PageIndex < grid.PageCount - 1)
            {
                writer.Write(" <a href=\"" + HttpUtility.HtmlAttributeEncode(this.Page.ClientScript.GetPostBackClientHyperlink(this, "next", true)) + "\">Next &gt;</a>");
            }

            writer.Write("</td></tr></table>");
        }
    }
}
