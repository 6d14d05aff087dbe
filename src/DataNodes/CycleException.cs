using System;

namespace MELNORA.DataNodes
{
    /// <summary>
    /// The exception that is thrown when a graph/tree cycle is found.
    /// </summary>
    public class CycleException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CycleException class.
        /// </summary>
        public CycleException() { }
        /// <summary>
        /// Initializes a new instance of the CycleException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CycleException(string message) : base(message) { }
        /// <summary>
        /// Initializes a new instance of the CycleException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the inner parameter is not null, the current exception is raised in a catch block that handles the inner exception.</param>
        public CycleException(string message, Exception inner) : base(message, inner) { }
    }
}
