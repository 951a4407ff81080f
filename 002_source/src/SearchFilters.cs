/*
 * Decides where a field's filter values come from, either user profiles or a SharePoint list. The
 * managed-people table is passed on only for user-related fields.
 */
using System;
using System.Data;
using System.Globalization;


namespace BraleTo.SharePoint.PeopleDirectory
{
	internal class SearchFilters : IDisposable
	{
		#region Fields
		private DataTable _dtFilters;
		#endregion

		#region Construction & Destruction
		/// <summary>
		/// Initialize new instance of <see cref="SearchFilters"/> class
		/// </summary>
		internal SearchFilters()
		{
			this._dtFilters = new DataTable();
			this._dtFilters.Locale = CultureInfo.InvariantCulture;
		}
		#endregion

		#region Methods
		/// <summary>
		/// The hidden-people table is forwarded only when it has rows and the field is in
		/// DefaultUserRelatedFields. Otherwise the overload without that table is used.
		/// </summary>
		internal static DataTable GetFilter(string filterField, DataTable dtManagedPeople)
		{
			if (dtManagedPeople != null && dtManagedPeople.Rows.Count > 0 && Common.Constants.DefaultUserRelatedFields.Contains(filterField))
			{
				return Data.UserProfileData.GetFilterValues(filterField, dtManagedPeople);
			}
			return Data.UserProfileData.GetFilterValues(filterField);
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases the DataTable created in the constructor.
		/// </summary>
		public void Dispose()
		{
			this._dtFilters.Dispose();
			GC.SuppressFinalize(this);
		}

		#endregion





		/// <summary>
		/// List-data counterpart of GetFilter that reads values from the user information list at
		/// userInfoList.
		/// </summary>
		internal static DataTable GetFilterFromList(string filterField, DataTable dtManagedPeople, string userInfoList)
		{
			if (dtManagedPeople != null && dtManagedPeople.Rows.Count > 0 && Common.Constants.DefaultUserRelatedFields.Contains(filterField))
			{
				return Data.ListDataManager.GetFilterValues(filterField, dtManagedPeople, userInfoList);
			}
			return Data.ListDataManager.GetFilterValues(filterField, userInfoList);
		}
	}
}
