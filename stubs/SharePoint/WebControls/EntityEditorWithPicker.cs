// Stand-in for SharePoint: a text box editor of entities (people, groups) with "Check Names" and a picker dialog.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// An entity editor: a text area of entities separated by ';'. On each postback the posted text is split on ';'
    /// and every part is checked through <see cref="ValidateEntity"/> (then, if still unresolved, through
    /// <see cref="ResolveErrorBySearch"/> for candidates). It draws the text area (id = ClientID, name = UniqueID),
    /// the checked entities, a "Check Names" button (a plain postback) and a "Browse" link that opens
    /// /_layouts/Picker.aspx?PickerDialogType=&lt;assembly-qualified name of <see cref="PickerDialogType"/>&gt;&amp;MultiSelect=..&amp;EditorId=&lt;ClientID&gt;;
    /// the picker page (see <see cref="PickerDialog"/>) appends the chosen keys to this text area.
    /// It is an <see cref="IValidator"/> of the page: <see cref="Validate"/> sets <see cref="IsValid"/>.
    /// </summary>
    public class EntityEditorWithPicker : WebControl, IPostBackDataHandler, IValidator
    {
        /// <summary>The picker page the Browse link opens.</summary>
        public const string PickerPageUrl = "~/_layouts/Picker.aspx";

        private ArrayList entities = new ArrayList();
        private bool isValid = true;
        private bool validatorEnabled = true;
        private bool multiSelect = true;

        /// <summary>The entities in the editor (<see cref="PickerEntity"/>), resolved or not.</summary>
        public ArrayList Entities
        {
            get { return this.entities; }
        }

        /// <summary>The resolved entities in the editor.</summary>
        public ArrayList ResolvedEntities
        {
            get
            {
                ArrayList resolved = new ArrayList();
                foreach (PickerEntity entity in this.entities)
                {
                    if (entity.IsResolved)
                    {
                        resolved.Add(entity);
                    }
                }

                return resolved;
            }
        }

        /// <summary>The keys of the resolved entities joined with ','; set: the entities named (split on ',' or ';'), each checked.</summary>
        public string CommaSeparatedAccounts
        {
            get { return string.Join(",", this.ResolvedEntities.Cast<PickerEntity>().Select(e => e.Key)); }

            set
            {
                this.UpdateEntities(this.CheckText(value, new[] { ',', ';' }));
            }
        }

        /// <summary>The message shown under the editor (set by <see cref="Validate"/> when an entity is unresolved).</summary>
        public string ErrorMessage { get; set; }

        /// <summary>Whether the last <see cref="Validate"/> found every entity resolved.</summary>
        public bool IsValid
        {
            get { return this.isValid; }
            set { this.isValid = value; }
        }

        /// <summary>Whether <see cref="Validate"/> checks anything (when false, the editor is always valid).</summary>
        public bool ValidatorEnabled
        {
            get { return this.validatorEnabled; }
            set { this.validatorEnabled = value; }
        }

        /// <summary>Whether more than one entity is allowed (default true).</summary>
        public bool MultiSelect
        {
            get { return this.multiSelect; }
            set { this.multiSelect = value; }
        }

        /// <summary>The <see cref="PickerDialog"/> type the Browse link opens; no Browse link when null.</summary>
        public Type PickerDialogType { get; set; }

        /// <summary>Whether the buttons are drawn under the text area rather than beside it.</summary>
        public bool PlaceButtonsUnderEntityEditor { get; set; }

        /// <summary>Whether the editor is the one inside a picker dialog (then it has no Browse link).</summary>
        internal bool InPickerDialog { get; set; }

        /// <summary>The image of the "Check Names" button (may be empty).</summary>
        protected virtual string DefaultCheckButtonImageName
        {
            get { return string.Empty; }
        }

        /// <summary>The rows of the text area.</summary>
        protected virtual int DefaultRows
        {
            get { return 1; }
        }

        /// <summary>The text of the text area: the keys of the entities joined with "; ".</summary>
        public string Text
        {
            get { return string.Join("; ", this.entities.Cast<PickerEntity>().Select(e => e.Key)); }
        }

        /// <summary>Checks one entity; the default returns it as given. The product's editor resolves it against its people.</summary>
        public virtual PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            return needsValidation;
        }

        /// <summary>Replaces the entities of the editor with the given <see cref="PickerEntity"/> objects (not checked again).</summary>
        public void UpdateEntities(ArrayList entities)
        {
            this.entities = new ArrayList();
            if (entities != null)
            {
                foreach (object entity in entities)
                {
                    if (entity is PickerEntity)
                    {
                        this.entities.Add(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the entities not yet resolved and sets <see cref="IsValid"/>: valid when every entity is resolved
        /// (and, without <see cref="MultiSelect"/>, there is at most one). Always valid when hidden or not enabled.
        /// </summary>
        public void Validate()
        {
            if (!this.ValidatorEnabled || !this.Visible)
            {
                this.IsValid = true;
                return;
            }

            ArrayList checkedEntities = new ArrayList();
            bool allResolved = true;
            foreach (PickerEntity entity in this.entities)
            {
                // an unresolved entity is checked anew from its key (its earlier matches are not kept)
                PickerEntity result = entity.IsResolved ? entity : this.Check(new PickerEntity { Key = entity.Key, DisplayText = entity.Key });
                allResolved &= result.IsResolved;
                checkedEntities.Add(result);
            }

            this.entities = checkedEntities;
            this.IsValid = allResolved && (this.MultiSelect || this.entities.Count <= 1);
            if (!this.IsValid && string.IsNullOrEmpty(this.ErrorMessage))
            {
                this.ErrorMessage = allResolved ? "You are only allowed to enter one item." : "No exact match was found.";
            }
        }

        /// <summary>Reads the posted text and checks each entity in it.</summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            this.UpdateEntities(this.CheckText(postCollection[postDataKey], new[] { ';', '\n' }));
            return false;
        }

        /// <summary>Nothing to raise.</summary>
        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }

        /// <summary>The candidates for a text that could not be resolved; the default finds none.</summary>
        protected virtual PickerEntity[] ResolveErrorBySearch(string unresolvedText)
        {
            return new PickerEntity[0];
        }

        /// <summary>Joins the page's validators.</summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.Validators.Add(this);
            }
        }

        /// <summary>Leaves the page's validators.</summary>
        protected override void OnUnload(EventArgs e)
        {
            if (this.Page != null)
            {
                this.Page.Validators.Remove(this);
            }

            base.OnUnload(e);
        }

        /// <summary>Writes the text area, the buttons, the checked entities and the error message.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"ms-entityeditor\" id=\"" + this.ClientID + "_container\">");
            writer.Write("<table cellpadding=\"0\" cellspacing=\"2\"><tr><td>");
            writer.Write(string.Format(
                "<textarea name=\"{0}\" id=\"{1}\" rows=\"{2}\" cols=\"40\" class=\"ms-input\"{3}>{4}</textarea>",
                HttpUtility.HtmlAttributeEncode(this.UniqueID),
                this.ClientID,
                Math.Max(1, this.DefaultRows),
                this.Enabled ? string.Empty : " disabled=\"disabled\"",
                HttpUtility.HtmlEncode(this.Text)));
            writer.Write(this.PlaceButtonsUnderEntityEditor ? "</td></tr><tr><td>" : "</td><td valign=\"top\">");
            this.RenderButtons(writer);
            writer.Write("</td></tr></table>");
            this.RenderEntities(writer);
            if (!string.IsNullOrEmpty(this.ErrorMessage))
            {
                writer.Write("<span class=\"ms-error\">" + HttpUtility.HtmlEncode(this.ErrorMessage) + "</span>");
            }

            writer.Write("</div>");
        }

        private void RenderButtons(HtmlTextWriter writer)
        {
            string image = this.DefaultCheckButtonImageName;
            writer.Write("<button type=\"submit\" name=\"" + HttpUtility.HtmlAttributeEncode(this.UniqueID + "$checkNames") + "\" value=\"1\" id=\"" + this.ClientID + "_checkNames\" title=\"Check Names\">");
            if (!string.IsNullOrEmpty(image))
            {
                writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(this.Url(image)) + "\" alt=\"\" /> ");
            }

            writer.Write("Check Names</button>");
            if (this.PickerDialogType != null && !this.InPickerDialog)
            {
                string url = this.Url(PickerPageUrl)
                    + "?PickerDialogType=" + HttpUtility.UrlEncode(this.PickerDialogType.AssemblyQualifiedName)
                    + "&MultiSelect=" + (this.MultiSelect ? "True" : "False")
                    + "&EditorId=" + HttpUtility.UrlEncode(this.ClientID);
                writer.Write(" <a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" id=\"" + this.ClientID + "_browse\" title=\"Browse\" target=\"_blank\"");
                writer.Write(" onclick=\"window.open(this.href,'PickerDialog','width=640,height=520,resizable=yes,scrollbars=yes');return false;\">Browse</a>");
            }
        }

        private void RenderEntities(HtmlTextWriter writer)
        {
            if (this.entities.Count == 0)
            {
                return;
            }

            writer.Write("<div class=\"ms-entityeditor-entities\">");
            foreach (PickerEntity entity in this.entities)
            {
                string title = string.IsNullOrEmpty(entity.Description) ? string.Empty : " title=\"" + HttpUtility.HtmlAttributeEncode(entity.Description) + "\"";
                if (entity.IsResolved)
                {
                    writer.Write("<span class=\"ms-entity-resolved\"" + title + ">" + HttpUtility.HtmlEncode(entity.ToString()) + "</span>; ");
                    continue;
                }

                writer.Write("<span class=\"ms-entity-unresolved\"" + title + ">" + HttpUtility.HtmlEncode(entity.Key ?? string.Empty) + "</span>");
                if (entity.MultipleMatches.Count > 0)
                {
                    writer.Write(" (");
                    bool first = true;
                    foreach (object match in entity.MultipleMatches)
                    {
                        PickerEntity candidate = match as PickerEntity;
                        if (candidate == null)
                        {
                            continue;
                        }

                        writer.Write((first ? string.Empty : ", ") + "<span class=\"ms-entity-match\">" + HttpUtility.HtmlEncode(candidate.Key ?? string.Empty) + "</span>");
                        first = false;
                    }

                    writer.Write(")");
                }

                writer.Write("; ");
            }

            writer.Write("</div>");
        }

        private string Url(string url)
        {
            try
            {
                return this.ResolveUrl(url);
            }
            catch (Exception)
            {
                return url.TrimStart('~');
            }
        }

        /// <summary>Splits a text into entities and checks each one.</summary>
        private ArrayList CheckText(string text, char[] separators)
        {
            ArrayList result = new ArrayList();
            foreach (string part in (text ?? string.Empty).Split(separators))
            {
                string key = part.Trim();
                if (key.Length > 0)
                {
                    result.Add(this.Check(new PickerEntity { Key = key, DisplayText = key }));
                }
            }

            return result;
        }

        /// <summary>Checks one entity through <see cref="ValidateEntity"/>, then <see cref="ResolveErrorBySearch"/> for candidates.</summary>
        private PickerEntity Check(PickerEntity entity)
        {
            string typed = entity.Key;
            PickerEntity result = this.ValidateEntity(entity) ?? entity;
            if (!result.IsResolved && result.MultipleMatches.Count == 0)
            {
                PickerEntity[] candidates = this.ResolveErrorBySearch(typed);
                if (candidates != null)
                {
                    foreach (PickerEntity candidate in candidates)
                    {
                        if (candidate != null)
                        {
                            result.MultipleMatches.Add(candidate);
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(result.Key))
            {
                result.Key = typed;
            }

            return result;
        }
    }
}
