// Stand-in for SharePoint: the SharePoint-specific members of the web part base class (tool parts, resources).
namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>A SharePoint web part: the tool part and resource members.</summary>
    public partial class WebPart
    {
        /// <summary>The tool parts shown for this web part in the tool pane; the default is the basic and the custom properties.</summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
        }

        /// <summary>The localised text for a resource id named by a <see cref="ResourcesAttribute"/>; the default is the id itself.</summary>
        public virtual string LoadResource(string id)
        {
            return id;
        }
    }
}
