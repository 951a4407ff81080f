/*
 * Result view kinds and sort directions, as cast from stored integers by the Utilities converters.
 */
namespace BraleTo.SharePoint.PeopleDirectory {
    internal enum SearchResultViewType {
        None = 0,
        CardView = 1,
        ListView = 2,
    }
    
    public enum SortOrder {
        Unspecified = 0,
        Ascending = 1,
        Descending = 2,
    }
}
