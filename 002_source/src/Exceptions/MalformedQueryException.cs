using System;
using System.Runtime.Serialization;

namespace BraleTo.SharePoint.PeopleDirectory.Exceptions
{
    /// <summary>
    /// The exception that is thrown when a search query cannot be executed.
    /// </summary>
    [Serializable]
    internal class MalformedQueryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MalformedQueryException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that made the query fail.</param>
        internal MalformedQueryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MalformedQueryException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialized object data.</param>
        /// <param name="context">The contextual information about the source.</param>
        protected MalformedQueryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
