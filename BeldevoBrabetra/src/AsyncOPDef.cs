/*
 * Runs a worker on the thread pool and tracks its outcome: progress, a result, and whether it
 * ended normally or by cancellation. The completion flags and the two end handlers are guarded by
 * locking the instance, and the handlers are taken and cleared under that lock so at most one of
 * them runs, and only once. Complete or Canceled may be called only once in total, while Cancel
 * merely raises IsCanceling for the worker to poll. If the worker throws, the exception is kept in
 * Error and the operation is completed with a numeric code.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace Beldevo.Brabetra
{
    public class AsyncOPDef: IAsyncOP
    {
        private bool _complete = false;
        private bool _canceled = false;

        public Action<float> OnProgress { get; set; }
        public Action<object> OnComplete { get; set; }
        public Action<object> OnCanceled { get; set; }
        public bool IsCanceling { get; private set; }
        public bool IsCanceled
        {
            get
            {
                lock (this)
                {
                    return _canceled;
                }
            }
            private set
            {
                _canceled = value;
            }
        }
        public bool IsComplete
        {
            get
            {
                lock (this)
                {
                    return _complete;
                }
            }
            private set
            {
                _complete = value;
            }
        }

        public object Result { get; private set; }
        public float Progress { get; set; }
        public Exception Error { get; set; }

        public void Cancel()
        {
            lock (this)
            {
                // This is only a request: nothing completes here, so the worker has to check
                // IsCanceling and call Canceled itself.
                IsCanceling = true;
            }
        }

        public void SetProgress(float val)
        {
            Progress = val;
            if (OnProgress != null) OnProgress(val);
        }

        public void Complete(object result)
        {
            Action<object> onComplete;

            lock (this)
            {
                // A second call of Complete or Canceled throws here, because both of them set
                // IsComplete.
                if (IsComplete) throw new InvalidOperationException();
                IsComplete = true;
                Result = result;
                onComplete = OnComplete;
                OnComplete = null;
                OnCanceled = null;
            }
            if (onComplete != null) onComplete(result);  // must not hold lock here!
        }

        public void Canceled(object result)
        {
            Action<object> onCanceled;

            lock (this)
            {
                if (IsComplete) throw new InvalidOperationException();
                IsComplete = true;
                IsCanceled = true;
                Result = result;
                onCanceled = OnCanceled;
                OnComplete = null;
                OnCanceled = null;
            }
            if (onCanceled != null) onCanceled(result);
        }

        public void Start(Action<IAsyncOP> worker)
        {
            ThreadPool.QueueUserWorkItem(
                s =>
                {
                    try
                    {
                        worker(this);
                    }
                    catch (Exception ex)
                    {
                        Error = ex;
                        Debug.WriteLine(Error);
                        int result = -1;
                        // The exception message becomes the result when it parses as an integer.
                        // For example, a message of "42" completes with 42, and any other text
                        // completes with -1.
                        bool isResultInt = Int32.TryParse(ex.Message, out result);
                        if (!isResultInt) result = -1;
                        // Progress is forced to 100 only when the failure completed the operation
                        // here, so a worker that completed before throwing keeps its own result.
                        if (!IsComplete)
                        {
                            Complete(result);
                            SetProgress(100);
                        }
                    }
                }
            );
        }
    }
}
