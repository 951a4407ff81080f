using System;
using BraleTo.SharePoint.PeopleDirectory.Common;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// Represents the field in Manage Properties view.
    /// </summary>
    internal class Field : IComparable<Field>
    {
        /// <summary>
        /// Initializes a new instance of the Field class with property name and property display name.
        /// </summary>
        /// <param name="name">The name of property.</param>
        /// <param name="displayName">The display name of property.</param>
        public Field(string name, string displayName)
        {
            this._name = name;
            this._displayName = displayName;
            // Fields built from a name and display name alone start visible, and IsMultivalued
            // stays false.
            this._visible = true;
        }

        /// <summary>
        /// Initializes a new instance of the Field class with property name, property display name and visibility.
        /// </summary>
        /// <param name="name">The name of property.</param>
        /// <param name="displayName">The display name of property.</param>
        /// <param name="visible">The visibility of property.</param>
        public Field(string name, string displayName, bool visible)
        {
            this._name = name;
            this._displayName = displayName;
            this._visible = visible;
        }

        /// <summary>
        /// Initializes a new instance of the Field class with property name, property display name, visibility multivalued.
        /// </summary>
        /// <param name="name">The name of property.</param>
        /// <param name="displayName">The display name of property.</param>
        /// <param name="visible">The visibility of property.</param>
        /// <param name="isMultivalued">Defines whether this property is multivalued.</param>
        public Field(string name, string displayName, bool visible, bool isMultivalued)
        {
            this._name = name;
            this._displayName = displayName;
            this._visible = visible;
            this._isMultivalued = isMultivalued;
        }

        /// <summary>
        /// Initializes a new instance of the Field class with property item.
        /// </summary>
        /// <param name="propertyItem">The property item from Manage properties view.</param>
        internal Field(SPListItem propertyItem)
        {
            // Parse never sets visibility, so a field read from the Manage Properties list starts
            // with Visible false until a caller sets it. Sortable still defaults to true.
            Parse(propertyItem);
        }

        /// <summary>
        /// Gets property name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets property display name.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// Gets whether this property is multivalued.
        /// </summary>
        public bool IsMultivalued
        {
            get { return _isMultivalued; }
        }

        /// <summary>
        /// Gets or sets whether this property is sortable.
        /// </summary>
        public bool Sortable
        {
            get { return _sortable; }
            set { _sortable = value; }
        }

        /// <summary>
        /// Gets or sets whether this property is visible.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>
        /// Compares with other object
        /// </summary>
        /// <param name="other">The target to be compared</param>
        /// <returns>1: bigger; 0: equals; -1: less</returns>
        public int CompareTo(Field other)
        {
            // Sort on a FieldCollection uses this order: a culture-sensitive comparison of display
            // names. This instance's display name must not be null.
            return this._displayName.CompareTo(other.DisplayName);
        }

        /// <summary>
        /// Parses from property item.
        /// </summary>
        /// <param name="propertyItem">The property item from Manage properties view.</param>
        private void Parse(SPListItem propertyItem)
        {
            //read property name
            string propertyName = propertyItem[Constants.ManagePropertiesListColumn_PropertyName] == null
                                      ? null
                                      : propertyItem[Constants.ManagePropertiesListColumn_PropertyName].ToString();
            // An empty or missing name column leaves _name null rather than empty.
            if (!String.IsNullOrEmpty(propertyName))
            {
                this._name = propertyName;
            }

            //read property display name.
            string displayName = propertyItem[Constants.ManagePropertiesListColumn_DisplayName] == null
                                     ? null
                                     : propertyItem[Constants.ManagePropertiesListColumn_DisplayName].ToString();
            // The display name falls back to the property name. For example, name "workphone" with
            // a blank display name column shows as "workphone". When both columns are empty, both
            // values stay null.
            this._displayName = String.IsNullOrEmpty(displayName) ? this._name : displayName;

            //read is multivalued.
            string multivalued = propertyItem[Constants.ManagePropertiesListColumn_IsMultiValued] == null
                                     ? null
                                     : propertyItem[Constants.ManagePropertiesListColumn_IsMultiValued].ToString();
            // A missing column is passed on as null. Utilities.ConvertStringToBool decides what
            // null or unexpected text maps to.
            bool isMultivalued = Utilities.ConvertStringToBool(multivalued);
            this._isMultivalued = isMultivalued;
        }

        private string _name;
        private string _displayName;
        private bool _visible;
        /// <summary>
        /// Every constructor leaves fields sortable unless a caller clears it.
        /// </summary>
        private bool _sortable = true;
        private bool _isMultivalued;
    }
}
