// Stand-in for SharePoint: the picker dialog — a query control, a result table and an editor of the chosen entities.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections.Specialized;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The picker dialog, shown by the picker page (/_layouts/Picker.aspx) that an editor's Browse link opens.
    /// The page makes it with <see cref="FromQueryString"/> and adds it to its form. The dialog shows
    /// its <see cref="QueryControl"/> (a text box and Search: the query control's IssueQuery fills <see cref="Results"/>),
    /// its <see cref="ResultControl"/> (the results; a click on a row adds the row's entity key, from the query
    /// control's GetEntity, to the dialog's editor) and its <see cref="EditorControl"/> (the chosen keys), then
    /// OK, which appends the chosen keys to the opener's editor text area (<see cref="EditorId"/>) and closes the window,
    /// and Cancel. The opener's editor resolves the keys on its next postback.
    /// </summary>
    public class PickerDialog : WebControl, INamingContainer
    {
        private readonly SimpleQueryControl queryControl;
        private readonly TableResultControl resultControl;
        private readonly EntityEditorWithPicker editorControl;
        private bool multiSelect = true;

        /// <summary>Creates the dialog from its three parts.</summary>
        public PickerDialog(SimpleQueryControl queryControl, TableResultControl resultControl, EntityEditorWithPicker editorControl)
        {
            if (queryControl == null)
            {
                throw new ArgumentNullException("queryControl");
            }

            if (resultControl == null)
            {
                throw new ArgumentNullException("resultControl");
            }

            if (editorControl == null)
            {
                throw new ArgumentNullException("editorControl");
            }

            this.queryControl = queryControl;
            this.resultControl = resultControl;
            this.editorControl = editorControl;
            queryControl.PickerDialog = this;
            resultControl.PickerDialog = this;
            editorControl.InPickerDialog = true;
        }

        /// <summary>The query control (search box).</summary>
        public SimpleQueryControl QueryControl
        {
            get { return this.queryControl; }
        }

        /// <summary>The result control (table of results).</summary>
        public TableResultControl ResultControl
        {
            get { return this.resultControl; }
        }

        /// <summary>The editor of the chosen entities.</summary>
        public EntityEditorWithPicker EditorControl
        {
            get { return this.editorControl; }
        }

        /// <summary>The results of the last query (set by the query control's IssueQuery); null before any query.</summary>
        public DataTable Results { get; set; }

        /// <summary>Whether more than one entity may be chosen (default true).</summary>
        public bool MultiSelect
        {
            get { return this.multiSelect; }
            set { this.multiSelect = value; }
        }

        /// <summary>The client id of the opener's editor text area that OK fills.</summary>
        public string EditorId { get; set; }

        /// <summary>
        /// Makes the dialog the picker page was asked for: PickerDialogType (an assembly-qualified type name of a
        /// <see cref="PickerDialog"/> with a parameterless constructor), MultiSelect (True / False) and EditorId.
        /// </summary>
        public static PickerDialog FromQueryString(NameValueCollection queryString)
        {
            if (queryString == null)
            {
                throw new ArgumentNullException("queryString");
            }

            string typeName = queryString["PickerDialogType"];
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("PickerDialogType is missing.");
            }

            Type type = Type.GetType(typeName, false) ?? System.Web.Compilation.BuildManager.GetType(typeName, false);
            if (type == null || !typeof(PickerDialog).IsAssignableFrom(type))
            {
                throw new ArgumentException("PickerDialogType does not name a picker dialog: " + typeName);
            }

            PickerDialog dialog = (PickerDialog)Activator.CreateInstance(type);
            dialog.ID = "PickerDialog";
            dialog.EditorId = queryString["EditorId"];
            if (!string.IsNullOrEmpty(queryString["MultiSelect"]))
            {
                dialog.MultiSelect = string.Equals(queryString["MultiSelect"], "true", StringComparison.OrdinalIgnoreCase);
            }

            return dialog;
        }

        /// <summary>A JavaScript string literal (single-quoted) for a text.</summary>
        internal static string JsString(string text)
        {
            return "'" + (text ?? string.Empty)
                .Replace("\\", "\\\\")
                .Replace("'", "\\'")
                .Replace("\"", "\\x22")
                .Replace("<", "\\x3c")
                .Replace(">", "\\x3e")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n") + "'";
        }

        /// <summary>Adds the query control, the result control and the editor.</summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.queryControl.ID = "Query";
            this.resultControl.ID = "Results";
            this.editorControl.ID = "Editor";
            this.editorControl.MultiSelect = this.MultiSelect;
            this.Controls.Add(this.queryControl);
            this.Controls.Add(this.resultControl);
            this.Controls.Add(this.editorControl);
        }

        /// <summary>Writes the query, the results, the editor and the OK / Cancel buttons.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();
            writer.Write("<script type=\"text/javascript\">"
                + "function PickerDialog_Add(id,key,multi){var t=document.getElementById(id);if(!t)return;var v=t.value.replace(/[;\\s]+$/,'');t.value=(multi&&v)?v+'; '+key:key;}"
                + "function PickerDialog_Return(id,openerId,multi){var v=document.getElementById(id).value.replace(/[;\\s]+$/,'');var o=window.opener;"
                + "if(v&&o&&!o.closed&&openerId){var t=o.document.getElementById(openerId);if(t){var c=t.value.replace(/[;\\s]+$/,'');t.value=(multi&&c)?c+'; '+v:v;}}window.close();}"
                + "</script>");
            writer.Write("<div class=\"ms-pickerdialog\" id=\"" + this.ClientID + "\">");
            writer.Write("<div class=\"ms-pickerquery\">");
            this.queryControl.RenderControl(writer);
            writer.Write("</div><div class=\"ms-pickerresult\">");
            this.resultControl.RenderControl(writer);
            writer.Write("</div><div class=\"ms-pickereditor\">");
            this.editorControl.RenderControl(writer);
            writer.Write("</div><div class=\"ms-pickerbuttons\">");
            writer.Write("<input type=\"button\" id=\"" + this.ClientID + "_ok\" value=\"OK\" onclick=\""
                + HttpUtility.HtmlAttributeEncode("PickerDialog_Return(" + JsString(this.editorControl.ClientID) + "," + JsString(this.EditorId) + "," + (this.MultiSelect ? "true" : "false") + ");")
                + "\" /> ");
            writer.Write("<input type=\"button\" id=\"" + this.ClientID + "_cancel\" value=\"Cancel\" onclick=\"window.close();\" />");
            writer.Write("</div></div>");
        }
    }
}
