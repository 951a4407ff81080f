using System.Collections.Generic;

namespace BraleTo.SharePoint.PeopleDirectory.Common
{
    #region ENUMS

    public enum UserDataSource
    {
        UserProfile = 0,
        SharePointList = 1
    }

    public enum SearchPredicate
    {
        None,
        Like,
        Contains,
        FreeText
    }


    public enum SearchFilterType
    {
        None,
        FreeText,
        List
    }
    #endregion
}
