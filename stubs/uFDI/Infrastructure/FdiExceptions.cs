// Stand-in for the maker's uFDI.Infrastructure framework (FDI exceptions), which can't be had: see README.md.
using System;
using uFDI.Infrastructure.DeviceAccess;

namespace uFDI.Infrastructure
{
    public class FdiException : Exception
    {
        public FdiException(string message) : base(message) { }
        public FdiException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A service call that ended with a bad status code.</summary>
    public class FdiServiceResultException : FdiException
    {
        public FdiServiceResultException(string message, Exception innerException, StatusCode statusCode, InnerErrorInfo errorInfo)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ErrorInfo = errorInfo;
        }

        public StatusCode StatusCode { get; }

        public InnerErrorInfo ErrorInfo { get; }
    }

    public class FdiAccessDeniedException : FdiException { public FdiAccessDeniedException(string message) : base(message) { } }
    public class FdiAlreadyLockedException : FdiException { public FdiAlreadyLockedException(string message) : base(message) { } }
    public class FdiAlreadyOpenedModalException : FdiException { public FdiAlreadyOpenedModalException(string message) : base(message) { } }
    public class FdiAlreadyOpenedNonModalException : FdiException { public FdiAlreadyOpenedNonModalException(string message) : base(message) { } }
    public class FdiCannotCloseUiException : FdiException { public FdiCannotCloseUiException(string message) : base(message) { } }
    public class FdiInvalidArgumentsException : FdiException { public FdiInvalidArgumentsException(string message) : base(message) { } }
    public class FdiInvalidNodeException : FdiException { public FdiInvalidNodeException(string message) : base(message) { } }
    public class FdiInvalidStateException : FdiException { public FdiInvalidStateException(string message) : base(message) { } }
    public class FdiInvalidSubscriptionIdException : FdiException { public FdiInvalidSubscriptionIdException(string message) : base(message) { } }
    public class FdiLockRequiredException : FdiException { public FdiLockRequiredException(string message) : base(message) { } }
    public class FdiMaxAgeInvalidException : FdiException { public FdiMaxAgeInvalidException(string message) : base(message) { } }
    public class FdiNotSupportedException : FdiException { public FdiNotSupportedException(string message) : base(message) { } }
    public class FdiNothingToDoException : FdiException { public FdiNothingToDoException(string message) : base(message) { } }
    public class FdiOutOfMemoryException : FdiException { public FdiOutOfMemoryException(string message) : base(message) { } }
    public class FdiRequestCancelledException : FdiException { public FdiRequestCancelledException(string message) : base(message) { } }
    public class FdiTimeoutException : FdiException { public FdiTimeoutException(string message) : base(message) { } }
    public class FdiTooManyOperationsException : FdiException { public FdiTooManyOperationsException(string message) : base(message) { } }
    public class FdiTooManySubscriptionsException : FdiException { public FdiTooManySubscriptionsException(string message) : base(message) { } }
    public class FdiUnexpectedErrorException : FdiException { public FdiUnexpectedErrorException(string message) : base(message) { } }

    public class FdiIOException : FdiException
    {
        public FdiIOException(string message) : base(message) { }
        public FdiIOException(string message, Exception innerException) : base(message, innerException) { }
    }
}
