using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BELLATIA.SLAM.Exceptions
{
    /// <summary>
    /// Error type for this tool, so callers can catch its failures apart from other exceptions.
    /// Every constructor passes straight to the matching System.Exception constructor and adds no
    /// state. When wrapping a lower-level failure, use the message-and-inner-exception constructor
    /// so the cause stays reachable through InnerException.
    /// </summary>
    public class SlamException : Exception
    {
        #region Constructors

        //
        // Summary:
        //     Initializes a new instance of the System.Exception class.
        public SlamException() { }

        //
        // Summary:
        //     Initializes a new instance of the System.Exception class with a specified
        //     error message.
        //
        // Parameters:
        //   message:
        //     The message that describes the error.
        public SlamException(string message) : base(message) { }

        //
        // Summary:
        //     Initializes a new instance of the System.Exception class with a specified error
        //     message and a reference to the inner exception that is the cause of this exception.
        //
        // Parameters:
        //   message:
        //     The error message that explains the reason for the exception.
        //
        //   innerException:
        //     The exception that is the cause of the current exception. If the innerException
        //     parameter is not a null reference, the current exception is raised in a catch
        //     block that handles the inner exception.
        public SlamException(string message, Exception innerException) : base(message, innerException) { }

        //
        // Summary:
        //     Initializes a new instance of the System.Exception class with serialized data.
        //
        // Parameters:
        //   info:
        //     The System.Runtime.Serialization.SerializationInfo that holds the serialized
        //     object data about the exception being thrown.
        //
        //   context:
        //     The System.Runtime.Serialization.StreamingContext that contains contextual
        //     information about the source or destination.
        public SlamException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
