// Stand-in for SharePoint: an error meant to be shown to the user of a web part page.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;

    /// <summary>An error whose message is shown to the user of a web part page (the tool pane shows it in place of the tool part).</summary>
    [Serializable]
    public class WebPartPageUserException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public WebPartPageUserException()
        {
        }

        /// <summary>Creates the exception with its message.</summary>
        public WebPartPageUserException(string message)
            : base(message)
        {
        }

        /// <summary>Creates the exception with its message and cause.</summary>
        public WebPartPageUserException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
