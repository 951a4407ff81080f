// Stand-in for SharePoint: one entity (a person, a group, ...) of an entity editor or picker.
namespace Microsoft.SharePoint.WebControls
{
    using System.Collections;

    /// <summary>An entity of an entity editor: its key, the text shown, whether it is resolved, and the matches found when it is not.</summary>
    public class PickerEntity
    {
        private Hashtable entityData = new Hashtable();
        private ArrayList multipleMatches = new ArrayList();

        /// <summary>The entity's key (e.g. the login name); the text typed, before it is resolved.</summary>
        public string Key { get; set; }

        /// <summary>The text shown for the entity.</summary>
        public string DisplayText { get; set; }

        /// <summary>A description (shown as the entity's tool tip).</summary>
        public string Description { get; set; }

        /// <summary>Whether the entity was resolved to exactly one known entity.</summary>
        public bool IsResolved { get; set; }

        /// <summary>The kind of entity (e.g. "User").</summary>
        public string EntityType { get; set; }

        /// <summary>Any further data about the entity.</summary>
        public Hashtable EntityData
        {
            get { return this.entityData; }
            set { this.entityData = value ?? new Hashtable(); }
        }

        /// <summary>The <see cref="PickerEntity"/> candidates found for an unresolved entity.</summary>
        public ArrayList MultipleMatches
        {
            get { return this.multipleMatches; }
            set { this.multipleMatches = value ?? new ArrayList(); }
        }

        /// <summary>The display text, else the key.</summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(this.DisplayText) ? this.Key : this.DisplayText;
        }
    }
}
