// Stand-in for SharePoint: the SharePoint exception.
namespace Microsoft.SharePoint
{
    using System;

    /// <summary>An error of SharePoint.</summary>
    [Serializable]
    public class SPException : Exception
    {
        /// <summary>An error without a message.</summary>
        public SPException()
        {
        }

        /// <summary>An error with a message.</summary>
        public SPException(string message)
            : base(message)
        {
        }

        /// <summary>An error with a message and its cause.</summary>
        public SPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
