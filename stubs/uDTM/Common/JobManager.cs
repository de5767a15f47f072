// Stand-in for the maker's uDTM framework (uDTM.Common.JobManager: jobs and their asynchronous operations), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using uDTM.Common.DataContracts;

namespace uDTM.Common.JobManager
{
    public delegate void ErrorCallback(string error);

    public delegate void ProgressCallback(ProgressInfo progressInfo);

    public delegate void AbortCallback(AbortMessage abortMessage);

    public class AsyncOperationCancelledException : Exception
    {
        public AsyncOperationCancelledException()
            : base("The operation was cancelled.")
        {
        }
    }

    /// <summary>An operation that completes once, with a result or an exception, and may be asked to cancel.</summary>
    public class AsyncOperation : IAsyncResult
    {
        private readonly object _Lock = new object();
        private readonly ManualResetEvent _Done = new ManualResetEvent(false);
        private readonly CancellationTokenSource _Cancellation = new CancellationTokenSource();
        private readonly int _CreatorThreadId = Thread.CurrentThread.ManagedThreadId;
        private AsyncCallback _Callback;
        private object _Result;
        private Exception _Exception;
        private bool _IsCompleted;

        public AsyncOperation(AsyncCallback callback, object asyncState)
        {
            Id = Guid.NewGuid();
            _Callback = callback;
            AsyncState = asyncState;
        }

        public Guid Id { get; }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle => _Done;

        public bool CompletedSynchronously { get; private set; }

        public bool IsCompleted
        {
            get
            {
                lock (_Lock)
                {
                    return _IsCompleted;
                }
            }
        }

        internal CancellationToken CancellationToken => _Cancellation.Token;

        public void Cancel()
        {
            _Cancellation.Cancel();
        }

        public void ThrowIfCancellationRequested()
        {
            if (_Cancellation.IsCancellationRequested)
            {
                throw new AsyncOperationCancelledException();
            }
        }

        internal void SetCallback(AsyncCallback callback, object asyncState)
        {
            _Callback = callback;
            AsyncState = asyncState;
        }

        internal void Fail(Exception exception)
        {
            Finish(null, exception);
        }

        /// <summary>The first completion counts; the callback runs after the wait handle is set.</summary>
        protected void Finish(object result, Exception exception)
        {
            lock (_Lock)
            {
                if (_IsCompleted)
                {
                    return;
                }

                _Result = result;
                _Exception = exception;
                _IsCompleted = true;
                CompletedSynchronously = Thread.CurrentThread.ManagedThreadId == _CreatorThreadId;
            }

            _Done.Set();
            _Callback?.Invoke(this);
        }

        internal object WaitForResult()
        {
            _Done.WaitOne();
            if (_Exception != null)
            {
                ExceptionDispatchInfo.Capture(_Exception).Throw();
            }

            return _Result;
        }
    }

    public class AsyncOperation<T> : AsyncOperation
    {
        public AsyncOperation(AsyncCallback callback, object asyncState)
            : base(callback, asyncState)
        {
        }

        public void Complete(T result)
        {
            Finish(result, null);
        }
    }

    public interface IJobManager
    {
    }

    /// <summary>A unit of work the job manager runs: it ends by completing <see cref="_AsyncResult"/>.</summary>
    public abstract class Job : IDisposable
    {
        protected AsyncOperation<object> _AsyncResult;

        protected Job(IJobManager jobManager)
        {
            _AsyncResult = new AsyncOperation<object>(null, null);
            Operation = _AsyncResult;
            JobId = Operation.Id;
        }

        public Guid JobId { get; }

        internal AsyncOperation<object> Operation { get; }

        protected abstract void Execute();

        internal void Run()
        {
            try
            {
                Execute();
            }
            catch (Exception ex)
            {
                Operation.Fail(ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposed)
        {
        }
    }

    /// <summary>Creates jobs from their type and constructor arguments and runs them off the caller's thread.</summary>
    public class JobManager : IJobManager
    {
        private readonly Dictionary<Guid, Job> _Jobs = new Dictionary<Guid, Job>();

        public object CreateJob(Type jobType, params object[] constructorArguments)
        {
            var job = (Job)Activator.CreateInstance(jobType, constructorArguments);
            lock (_Jobs)
            {
                _Jobs.Add(job.JobId, job);
            }

            return job;
        }

        public IAsyncResult BeginJob(Guid jobId, AsyncCallback callback, object asyncState)
        {
            Job job = Find(jobId);
            job.Operation.SetCallback(callback, asyncState);
            ThreadPool.QueueUserWorkItem(state => job.Run());
            return job.Operation;
        }

        /// <summary>Waits for the job, forgets and disposes it, and hands back its result or throws its exception.</summary>
        public object EndJobWithResult(Guid jobId)
        {
            Job job = Find(jobId);
            try
            {
                return job.Operation.WaitForResult();
            }
            finally
            {
                lock (_Jobs)
                {
                    _Jobs.Remove(jobId);
                }

                job.Dispose();
            }
        }

        public void CancelJob(Guid jobId)
        {
            Job job;
            lock (_Jobs)
            {
                _Jobs.TryGetValue(jobId, out job);
            }

            job?.Operation.Cancel();
        }

        private Job Find(Guid jobId)
        {
            lock (_Jobs)
            {
                if (_Jobs.TryGetValue(jobId, out Job job))
                {
                    return job;
                }
            }

            throw new ArgumentException(string.Format("No job {0}.", jobId), nameof(jobId));
        }
    }
}
