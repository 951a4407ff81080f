/*
 * Exception type with an optional message; its protected SerializationInfo constructor lets the
 * runtime rebuild it on deserialization, which the Serializable attribute needs.
 */
using System;
using System.Runtime.Serialization;

namespace BraleTo.SharePoint.PeopleDirectory.Custom_Exceptions
{
    [Serializable]
    class IsNotSearchAdminException : Exception
    {
        internal IsNotSearchAdminException()
        {
        }

        internal IsNotSearchAdminException(string message)
            : base(message)
        {
        }

        protected IsNotSearchAdminException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
