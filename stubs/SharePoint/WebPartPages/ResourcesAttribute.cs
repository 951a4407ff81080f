// Stand-in for SharePoint: names the resources that localise a web part property in the tool pane.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;

    /// <summary>The resource ids of a web part property's name, category and description, read through <see cref="WebPart.LoadResource"/>.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ResourcesAttribute : Attribute
    {
        /// <summary>Creates the attribute from the three resource ids.</summary>
        public ResourcesAttribute(string friendlyNameId, string categoryId, string descriptionId)
        {
            this.FriendlyNameId = friendlyNameId;
            this.CategoryId = categoryId;
            this.DescriptionId = descriptionId;
        }

        /// <summary>The resource id of the property's display name.</summary>
        public string FriendlyNameId { get; private set; }

        /// <summary>The resource id of the property's category.</summary>
        public string CategoryId { get; private set; }

        /// <summary>The resource id of the property's description.</summary>
        public string DescriptionId { get; private set; }
    }
}
