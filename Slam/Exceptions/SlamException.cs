using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Slam.Exceptions
{
    /// <summary>
    /// Exception base class for exceptions from SLAM
    /// </summary>
    public class SlamException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SlamException() : base() { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">exception message</param>
        public SlamException(string message) : base(message) { }
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="message">exception message</param>
        /// <param name="innerException">exception that caused the exception</param>
        public SlamException(string message,Exception innerException) : base(message,innerException) { }
#pragma warning disable 1591
        /// <summary>
        /// Used when the exception is deserialized after crossing a process boundary; the base
        /// constructor restores the message, inner exception and stack trace from info, so nothing
        /// else is read here.
        /// </summary>
        public SlamException(SerializationInfo info, StreamingContext context) : base(info, context) { }
#pragma warning restore 1591
    }
}
