// Stand-in for SharePoint: the tool part that edits the custom properties a web part declares.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// The web part's own browsable properties ([WebBrowsable(true)], declared by the product's class), grouped by
    /// category; names, categories and descriptions come from <see cref="ResourcesAttribute"/> through
    /// <see cref="WebPart.LoadResource"/>. A check box edits a bool, a drop-down an enum, a text box anything else.
    /// </summary>
    public class CustomPropertyToolPart : ToolPart
    {
        private readonly List<KeyValuePair<PropertyInfo, Control>> editors = new List<KeyValuePair<PropertyInfo, Control>>();
        private Label error;

        /// <summary>Creates the tool part.</summary>
        public CustomPropertyToolPart()
        {
            this.Title = "Miscellaneous";
        }

        /// <summary>The properties the tool part edits.</summary>
        public static IList<PropertyInfo> GetCustomProperties(Type webPartType)
        {
            List<PropertyInfo> found = new List<PropertyInfo>();
            foreach (PropertyInfo property in webPartType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Assembly declaredIn = property.DeclaringType.Assembly;
                if (declaredIn == typeof(WebPart).Assembly || declaredIn == typeof(System.Web.UI.Control).Assembly)
                {
                    continue;
                }

                WebBrowsableAttribute browsable = (WebBrowsableAttribute)Attribute.GetCustomAttribute(property, typeof(WebBrowsableAttribute));
                if (browsable != null && browsable.Browsable && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    found.Add(property);
                }
            }

            return found;
        }

        /// <summary>Writes the edited values to the web part; values that do not convert are reported under the tool part.</summary>
        public override void ApplyChanges()
        {
            this.EnsureChildControls();
            if (this.WebPartToEdit == null)
            {
                return;
            }

            List<string> errors = new List<string>();
            foreach (KeyValuePair<PropertyInfo, Control> pair in this.editors)
            {
                try
                {
                    pair.Key.SetValue(this.WebPartToEdit, ReadEditor(pair.Key.PropertyType, pair.Value), null);
                }
                catch (Exception ex)
                {
                    errors.Add(pair.Key.Name + ": " + (ex.InnerException ?? ex).Message);
                }
            }

            this.error.Text = System.Web.HttpUtility.HtmlEncode(string.Join("; ", errors.ToArray()));
        }

        /// <summary>Reads the values from the web part into the editors.</summary>
        public override void SyncChanges()
        {
            this.EnsureChildControls();
            if (this.WebPartToEdit == null)
            {
                return;
            }

            foreach (KeyValuePair<PropertyInfo, Control> pair in this.editors)
            {
                WriteEditor(pair.Value, pair.Key.GetValue(this.WebPartToEdit, null));
            }
        }

        /// <summary>Creates one editor per property, under its category, filled from the web part on the first request.</summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.editors.Clear();
            WebPart webPart = this.WebPartToEdit;
            if (webPart != null)
            {
                List<string> categories = new List<string>();
                Dictionary<string, List<PropertyInfo>> byCategory = new Dictionary<string, List<PropertyInfo>>();
                foreach (PropertyInfo property in GetCustomProperties(webPart.GetType()))
                {
                    ResourcesAttribute resources = (ResourcesAttribute)Attribute.GetCustomAttribute(property, typeof(ResourcesAttribute));
                    CategoryAttribute category = (CategoryAttribute)Attribute.GetCustomAttribute(property, typeof(CategoryAttribute));
                    string categoryName = this.Resource(resources == null ? null : resources.CategoryId, category == null ? this.Title : category.Category);
                    if (!byCategory.ContainsKey(categoryName))
                    {
                        categories.Add(categoryName);
                        byCategory[categoryName] = new List<PropertyInfo>();
                    }

                    byCategory[categoryName].Add(property);
                }

                foreach (string categoryName in categories)
                {
                    if (categoryName != this.Title)
                    {
                        this.Controls.Add(new LiteralControl("<div class=\"ms-TPCategory\">" + System.Web.HttpUtility.HtmlEncode(categoryName) + "</div>"));
                    }

                    foreach (PropertyInfo property in byCategory[categoryName])
                    {
                        ResourcesAttribute resources = (ResourcesAttribute)Attribute.GetCustomAttribute(property, typeof(ResourcesAttribute));
                        WebDisplayNameAttribute displayName = (WebDisplayNameAttribute)Attribute.GetCustomAttribute(property, typeof(WebDisplayNameAttribute));
                        string label = this.Resource(resources == null ? null : resources.FriendlyNameId, displayName == null ? property.Name : displayName.DisplayName);
                        Control editor = MakeEditor(property);
                        if (editor is WebControl && resources != null)
                        {
                            ((WebControl)editor).ToolTip = this.Resource(resources.DescriptionId, string.Empty);
                        }

                        this.editors.Add(new KeyValuePair<PropertyInfo, Control>(property, editor));
                        WebPartToolPart.AddRow(this, label, editor);
                    }
                }
            }

            this.error = new Label();
            this.error.CssClass = "ms-error";
            this.Controls.Add(this.error);
            if (this.Page == null || !this.Page.IsPostBack)
            {
                this.SyncChanges();
            }
        }

        private static Control MakeEditor(PropertyInfo property)
        {
            string id = "Property_" + property.Name;
            if (property.PropertyType == typeof(bool))
            {
                return new CheckBox { ID = id };
            }

            if (property.PropertyType.IsEnum)
            {
                DropDownList list = new DropDownList { ID = id };
                foreach (string name in Enum.GetNames(property.PropertyType))
                {
                    list.Items.Add(name);
                }

                return list;
            }

            return new TextBox { ID = id };
        }

        private static object ReadEditor(Type type, Control editor)
        {
            if (editor is CheckBox)
            {
                return ((CheckBox)editor).Checked;
            }

            if (editor is DropDownList)
            {
                return Enum.Parse(type, ((DropDownList)editor).SelectedValue);
            }

            string text = ((TextBox)editor).Text;
            if (type == typeof(string))
            {
                return text;
            }

            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static void WriteEditor(Control editor, object value)
        {
            if (editor is CheckBox)
            {
                ((CheckBox)editor).Checked = value is bool && (bool)value;
            }
            else if (editor is DropDownList)
            {
                ((DropDownList)editor).SelectedValue = value == null ? null : value.ToString();
            }
            else
            {
                ((TextBox)editor).Text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private string Resource(string id, string fallback)
        {
            if (string.IsNullOrEmpty(id))
            {
                return fallback;
            }

            try
            {
                string text = this.WebPartToEdit.LoadResource(id);
                return string.IsNullOrEmpty(text) ? fallback : text;
            }
            catch (Exception)
            {
                // resources not reachable (e.g. outside a hosted request)
                return fallback;
            }
        }
    }
}
