using System;
using System.Runtime.Serialization;
using BrireRen.Talvovio.Messaging.Native;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The calling application failed to provide required data. The data value may be null
    /// or an empty string.
    /// </summary>
    [Serializable]
    public class STDException : Exception
    {
        /// <summary>
        ///  Create an STDException from a message
        /// </summary>
        /// <param name="message">The message to go with the exception</param>
        public STDException(string message) : base(message)
        {
        }

        /// <summary>
        ///  Create an STDException from a message and cause.
        /// </summary>
        /// <param name="message">The message to go with the exception</param>
        /// <param name="cause">The exception that caused this exception to occur</param>
        public STDException(string message, Exception cause) : base(message, cause)
        {
        }

        /// <summary>
        ///  Used to serialize and deserialize the exception data for this exception.
        /// </summary>
        /// <param name="info">
        ///  The serialization info containing data pertinent to this exception such as:
        ///  <ol>
        ///   <li>Exception message string</li>
        ///   <li>Stack trace string</li>
        ///   <li>HResult code</li>
        ///  </ol>
        /// </param>
        /// <param name="context">
        ///  The serialization context, which, under normal circumstances, would just be used to deserialize
        ///  the info parameter back to its basics.
        /// </param>
        protected STDException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// CSDK function called to retrieve field return null. There is no corresponding field
    /// for the data sought after.
    /// </summary>
    [Serializable]
    public class FieldNotFoundException : STDException
    {
        /// <summary>
        /// The serialization constructor does not restore this field, so EntityNotFound is null
        /// after deserialization.
        /// </summary>
        private readonly string m_entity;

        /// <summary>
        ///  Getter for Entity Not Found.
        /// </summary>
        public string EntityNotFound
        {
            get
            {
                return m_entity;
            }
        }

        /// <summary>
        ///  Create a FieldNotFoundException from an entity and message
        /// </summary>
        /// <param name="entity">The entity that was missing</param>
        /// <param name="message">The message to go with the exception</param>
        public FieldNotFoundException(string entity, string message) : base(message)
        {
            m_entity = entity;
        }

        /// <summary>
        ///  Create a FieldNotFoundException from an entity, message, and cause.
        /// </summary>
        /// <param name="entity">The missing entity</param>
        /// <param name="message">The message pertaining to this exception</param>
        /// <param name="cause">The exception that caused this exception to occur</param>
        public FieldNotFoundException(string entity, string message, Exception cause)
            : base(message, cause)
        {
            m_entity = entity;
        }

        /// <summary>
        ///  Used to serialize and deserialize the exception data for this exception.
        /// </summary>
        /// <param name="info">The serialization info containing data pertinent to this exception system</param>
        /// <param name="context">The serialization context</param>
        protected FieldNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        ///  Print out pertinent information to a string.
        /// </summary>
        public override string ToString()
        {
            // The entity is placed before the base exception text; a null entity prints as "Field:
            // not found".
            return "Field: " + m_entity + " not found\r\n" + base.ToString();
        }
    }

    /// <summary>
    ///  An error returned by the underlying CSDK.
    /// </summary>
    [Serializable]
    public class OperationErrorException : Exception
    {
        private readonly ReturnCode m_returnCode;
        private readonly SDKErrorInfo m_errorInfo;

        internal OperationErrorException(SDKErrorInfo errorInfo, string message)
            : base(message)
        {
            // Building the exception from error info alone always records the generic failure code
            // TALVOVIO_FAIL.
            m_returnCode = ReturnCode.TALVOVIO_FAIL;
            m_errorInfo = errorInfo;
        }

        internal OperationErrorException(ReturnCode returnCode, string message)
            : base(message)
        {
            // m_errorInfo is left null on this path, so ErrorInfo returns null.
            m_returnCode = returnCode;
        }

        /// <summary>
        /// Does not fetch the last native error; the cause carries the failure.
        /// </summary>
        internal OperationErrorException(ReturnCode returnCode, string message, System.Exception cause)
            : this(returnCode, message, cause, false)
        {
        }

        internal OperationErrorException(ReturnCode returnCode, string message, System.Exception cause, bool fetchLastSDKError)
            : base(message, cause)
        {
            m_returnCode = returnCode;
            // Only when asked does this pull the last error recorded by the native layer. It has
            // to be built right after the failing call, before another call replaces that error.
            if (fetchLastSDKError)
            {
                m_errorInfo = MAdapter.MGetLastError();
            }
        }

        /// <summary>
        ///  The ReturnCode associated with this exception.
        /// </summary>
        public ReturnCode ReturnCode
        {
            get
            {
                return m_returnCode;
            }
        }

        /// <summary>
        ///  The SubCode associated with this exception.
        /// </summary>
        public SDKErrorInfo ErrorInfo
        {
            get
            {
                return m_errorInfo;
            }
        }

        /// <summary>
        /// The return code and error info are not restored here; after deserialization they read as
        /// their default values and null.
        /// </summary>
        internal OperationErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        ///  Print out pertinent information about this exception to a string.
        /// </summary>
        public override string ToString()
        {
            // The null-conditional operator prints an empty Error Info when no SDKErrorInfo was
            // captured.
            return "Operation Error: ReturnCode = " + ReturnCode.ToString() + " Error Info: " + ErrorInfo?.ToString() + "\r\n" + base.ToString();
        }
    }

    /// <summary>
    /// More than likely a thread wasn't created in the SdkCreator or could not
    /// be spawned.
    /// </summary>
    [Serializable]
    public class FatalErrorException : Exception
    {
        /// <summary>
        ///  Create a FatalErrorException from a message
        /// </summary>
        /// <param name="message">The message to go with the exception</param>
        public FatalErrorException(string message) : base(message)
        {
        }

        /// <summary>
        ///  Create a FatalErrorException from a message and cause.
        /// </summary>
        /// <param name="message">The message to go with the exception</param>
        /// <param name="cause">The exception that caused this exception to occur</param>
        public FatalErrorException(string message, Exception cause) : base(message, cause)
        {
        }

        /// <summary>
        ///  Used to serialize and deserialize the exception data for this exception.
        /// </summary>
        /// <param name="info">The serialization info containing data pertinent to this exception system</param>
        /// <param name="context">The serialization context</param>
        protected FatalErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
