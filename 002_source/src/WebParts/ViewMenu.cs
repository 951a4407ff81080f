/*
 * Declares a ToolBarMenuButton subclass that adds nothing but an empty parameterless constructor.
 */
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.PeopleDirectory.WebParts 
{
    class ViewMenu : ToolBarMenuButton
    {
        public ViewMenu()
        {
        }
    }
}
