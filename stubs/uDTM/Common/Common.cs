// Stand-in for the maker's uDTM framework (uDTM.Common: logger, manual operations, communication and progress contracts), which can't be had: see README.md.
using System;
using System.Threading;
using uDTM.Common.JobManager;

namespace uDTM.Common
{
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);

        void Debug(string message);

        void Exception(string message, Exception exception);
    }

    /// <summary>An operation whose work is started by <see cref="Execute"/> and which is completed by hand.</summary>
    public class ManualAsyncOperation : AsyncOperation
    {
        private readonly Action<ManualAsyncOperation, CancellationToken> _Work;
        private readonly ILogger _Log;

        public ManualAsyncOperation(Action<ManualAsyncOperation, CancellationToken> work, AsyncCallback callback, object asyncState, ILogger logger)
            : base(callback, asyncState)
        {
            _Work = work;
            _Log = logger;
        }

        public void Execute()
        {
            try
            {
                _Work(this, CancellationToken);
            }
            catch (Exception ex)
            {
                _Log?.Exception("ManualAsyncOperation::Execute: the work failed", ex);
                SetException(ex);
            }
        }

        public void SetComplete()
        {
            Finish(null, null);
        }

        public void SetException(Exception exception)
        {
            Fail(exception);
        }
    }

    public class ManualAsyncOperation<T> : ManualAsyncOperation
    {
        public ManualAsyncOperation(Action<ManualAsyncOperation<T>, CancellationToken> work, AsyncCallback callback, object asyncState, ILogger logger)
            : base((operation, cancelToken) => work((ManualAsyncOperation<T>)operation, cancelToken), callback, asyncState, logger)
        {
        }

        /// <summary>Waits for completion; throws the exception the operation ended with.</summary>
        public T Result => (T)WaitForResult();

        public void SetComplete(T result)
        {
            Finish(result, null);
        }
    }
}

namespace uDTM.Common.DtmCommunication
{
    public interface IOnlineCommunication
    {
    }

    public interface IOfflineCommunication
    {
    }
}

namespace uDTM.Common.DataContracts
{
    public class ProgressInfo
    {
        public ProgressInfo(int percent)
            : this(percent, Guid.Empty)
        {
        }

        public ProgressInfo(int percent, Guid transactionId)
        {
            Percent = percent;
            TransactionId = transactionId;
        }

        public int Percent { get; }

        public Guid TransactionId { get; }

        public string Message { get; set; }
    }

    public class AbortMessage
    {
        public AbortMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
