// Stand-in for the maker's uFDI.Infrastructure framework (FDI exceptions), which can't be had: see README.md.
using System;
using System.Runtime.Serialization;
using uFDI.Infrastructure.DeviceAccess;

namespace uFDI.Infrastructure
{
    /// <summary>The FDI exceptions are serialisable as exceptions are: a service carries them as the detail of its faults.</summary>
    [Serializable]
    public class FdiException : Exception
    {
        public FdiException(string message) : base(message) { }
        public FdiException(string message, Exception innerException) : base(message, innerException) { }
        protected FdiException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>A service call that ended with a bad status code.</summary>
    [Serializable]
    public class FdiServiceResultException : FdiException
    {
        public FdiServiceResultException(string message, Exception innerException, StatusCode statusCode, InnerErrorInfo errorInfo)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ErrorInfo = errorInfo;
        }

        protected FdiServiceResultException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            StatusCode = (StatusCode)info.GetUInt32(nameof(StatusCode));
            ErrorInfo = (InnerErrorInfo)info.GetValue(nameof(ErrorInfo), typeof(InnerErrorInfo));
        }

        public StatusCode StatusCode { get; }

        public InnerErrorInfo ErrorInfo { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(StatusCode), (uint)StatusCode);
            info.AddValue(nameof(ErrorInfo), ErrorInfo, typeof(InnerErrorInfo));
        }
    }

    [Serializable]
    public class FdiAccessDeniedException : FdiException
    {
        public FdiAccessDeniedException(string message) : base(message) { }
        protected FdiAccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiAlreadyLockedException : FdiException
    {
        public FdiAlreadyLockedException(string message) : base(message) { }
        protected FdiAlreadyLockedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiAlreadyOpenedModalException : FdiException
    {
        public FdiAlreadyOpenedModalException(string message) : base(message) { }
        protected FdiAlreadyOpenedModalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiAlreadyOpenedNonModalException : FdiException
    {
        public FdiAlreadyOpenedNonModalException(string message) : base(message) { }
        protected FdiAlreadyOpenedNonModalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiCannotCloseUiException : FdiException
    {
        public FdiCannotCloseUiException(string message) : base(message) { }
        protected FdiCannotCloseUiException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiInvalidArgumentsException : FdiException
    {
        public FdiInvalidArgumentsException(string message) : base(message) { }
        protected FdiInvalidArgumentsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiInvalidNodeException : FdiException
    {
        public FdiInvalidNodeException(string message) : base(message) { }
        protected FdiInvalidNodeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiInvalidStateException : FdiException
    {
        public FdiInvalidStateException(string message) : base(message) { }
        protected FdiInvalidStateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiInvalidSubscriptionIdException : FdiException
    {
        public FdiInvalidSubscriptionIdException(string message) : base(message) { }
        protected FdiInvalidSubscriptionIdException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiLockRequiredException : FdiException
    {
        public FdiLockRequiredException(string message) : base(message) { }
        protected FdiLockRequiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiMaxAgeInvalidException : FdiException
    {
        public FdiMaxAgeInvalidException(string message) : base(message) { }
        protected FdiMaxAgeInvalidException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiNotSupportedException : FdiException
    {
        public FdiNotSupportedException(string message) : base(message) { }
        protected FdiNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiNothingToDoException : FdiException
    {
        public FdiNothingToDoException(string message) : base(message) { }
        protected FdiNothingToDoException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiOutOfMemoryException : FdiException
    {
        public FdiOutOfMemoryException(string message) : base(message) { }
        protected FdiOutOfMemoryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiRequestCancelledException : FdiException
    {
        public FdiRequestCancelledException(string message) : base(message) { }
        protected FdiRequestCancelledException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiTimeoutException : FdiException
    {
        public FdiTimeoutException(string message) : base(message) { }
        protected FdiTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiTooManyOperationsException : FdiException
    {
        public FdiTooManyOperationsException(string message) : base(message) { }
        protected FdiTooManyOperationsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiTooManySubscriptionsException : FdiException
    {
        public FdiTooManySubscriptionsException(string message) : base(message) { }
        protected FdiTooManySubscriptionsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiUnexpectedErrorException : FdiException
    {
        public FdiUnexpectedErrorException(string message) : base(message) { }
        protected FdiUnexpectedErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FdiIOException : FdiException
    {
        public FdiIOException(string message) : base(message) { }
        public FdiIOException(string message, Exception innerException) : base(message, innerException) { }
        protected FdiIOException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
