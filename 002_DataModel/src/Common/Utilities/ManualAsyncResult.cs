/*
 * Implements IAsyncResult for an operation whose completion is reported by hand rather than by a
 * delegate's BeginInvoke. An instance is either built already finished, with a result or
 * exception, in which case the callback fires inside the constructor, or built pending and
 * finished later by ReportCompletion or ReportFailure from any thread. Those calls store the
 * outcome under a private lock, set the ManualResetEvent that AsyncWaitHandle exposes, and then
 * invoke the callback outside the lock. Result never blocks: it returns the stored value or throws
 * the stored exception once completion is recorded.
 */
using System;
using System.Threading;

namespace Fdi.Ui.Common.Utilities
{

    /// <summary>
    /// This implementation of <seealso cref="IAsyncResult"/> supports a manual completion event.
    /// </summary>
    /// <typeparam name="TResult">The result data type delivered upon successful asynchronous operation</typeparam>
    public class ManualAsyncResult<TResult> : IAsyncResult, IDisposable
    {
        /// <summary>
        /// Guards _completed, _result and _exception, so a reader never sees the completed flag
        /// without the outcome that goes with it.
        /// </summary>
        readonly object _lockObject;
        readonly AsyncCallback _asyncCallback;
        readonly object _asyncState;
        readonly bool _completedSynchronously;

        /// <summary>
        /// Starts signalled for synchronous completion, so waiters on AsyncWaitHandle return at
        /// once; otherwise the report methods set it.
        /// </summary>
        ManualResetEvent _operationCompletedEvent;

        bool _completed;
        TResult _result;
        Exception _exception;


        private ManualAsyncResult(AsyncCallback asyncCallback, object asyncState, bool completedSynchronously)
        {
            this._lockObject = new object();

            this._asyncCallback = asyncCallback;
            this._asyncState = asyncState;
            // Both flags come from one argument, so a synchronously completed instance is already
            // complete when its callback runs.
            this._completed = this._completedSynchronously = completedSynchronously;

            this._operationCompletedEvent = new ManualResetEvent(completedSynchronously);
        }



        public ManualAsyncResult(AsyncCallback asyncCallback, object asyncState)
            : this(asyncCallback, asyncState, false)
        {

        }

        public ManualAsyncResult(AsyncCallback asyncCallback, object asyncState, TResult resultOfSynchronousCompletion)
            : this(asyncCallback, asyncState, true)
        {
            // Assigned before the callback runs, so a callback that reads Result gets this value
            // and not the default.
            this._result = resultOfSynchronousCompletion;

            // The callback runs on the creating thread before the constructor returns; the creator
            // holds no reference yet, so the callback must use the instance it is passed.
            if (asyncCallback != null)
            {
                //notify synchronous completion:
                asyncCallback(this);
            }
        }


        public ManualAsyncResult(AsyncCallback asyncCallback, object asyncState, Exception exceptionExceptionOfSynchronousCompletion)
            : this(asyncCallback, asyncState, true)
        {
            // If this is null, Result returns the default TResult, because Result throws only when
            // _exception is set.
            this._exception = exceptionExceptionOfSynchronousCompletion;

            if (asyncCallback != null)
            {
                //notify synchronous completion:
                asyncCallback(this);
            }
        }



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _operationCompletedEvent != null)
            {
                _operationCompletedEvent = null;
            }
        }



        /// <summary>
        /// Signals that the asynchronous operation has completed, invokes the <seealso cref="System.AsyncCallback"/>
        /// and delivers the given <paramref name="result"/> in <see cref="Result"/>.
        /// </summary>
        /// <param name="result"></param>
        public void ReportCompletion(TResult result)
        {
            lock (this._lockObject)
            {
                this._result = result;
                this._completed = true;
                // The event is set inside the lock and after the outcome fields, so a thread woken
                // through AsyncWaitHandle always finds IsCompleted true and the outcome stored.
                this._operationCompletedEvent.Set();
            }

            //notify completion:
            if (_asyncCallback != null)
            {
                // Runs on the reporting thread after the lock is released, so the callback's work
                // does not hold up other threads reading IsCompleted or Result.
                _asyncCallback(this);
            }

        }

        public void ReportFailure(Exception exception)
        {
            lock (this._lockObject)
            {
                this._exception = exception;
                this._completed = true;
                this._operationCompletedEvent.Set();
            }

            //notify completion:
            if (_asyncCallback != null)
            {
                _asyncCallback(this);
            }
        }



        public TResult Result
        {
            get
            {
                lock (this._lockObject)
                {
                    // Throws instead of waiting, so callers must wait on AsyncWaitHandle or the
                    // callback first.
                    if (!_completed)//don't enter the WaitOne() to save complexity for NULL case
                        throw new InvalidOperationException("Result of asynchronous operation requested before completion");

                    // A recorded failure takes precedence: every read of Result throws the same
                    // stored exception object.
                    if (_exception != null)
                        throw _exception;

                    return _result;//maybe NULL for void result.
                }
            }
        }

        public System.AsyncCallback AsyncCallback => _asyncCallback;

        public object AsyncState => _asyncState;

        public WaitHandle AsyncWaitHandle => _operationCompletedEvent;

        public bool CompletedSynchronously => _completedSynchronously;

        public bool IsCompleted
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._completed;
                }
            }
        }
    }
}
