/*
 * Runs a background job that returns a value of type R and hands the outcome to callbacks. A
 * subclass supplies Go; Exec calls it and turns either its return value or any exception it throws
 * into a TaskResult, so Exec itself does not throw for exceptions from Go. ExecAsync runs Exec on
 * a started Task. When it completes, the continuation marks the task done, calls OnFinish, passes
 * the result to the done action (on the WPF dispatcher by default) and runs FinalAction last.
 * Error and CheckResult throw TaskException from inside Go, so any failed check ends as a failed
 * result with a code and message.
 */
using System;
using System.Threading.Tasks;
using weltator.module.runnable.task.result;
using weltator.net;
using weltator.net.Result;
using weltator.util;
using Newtonsoft.Json;

namespace weltator.module.runnable.task
{
    public abstract class BaseTask<R> : StackTask
    {
        /// <summary>
        /// Set by the constructor or by SetDoneAction; when null, the continuation skips the
        /// callback.
        /// </summary>
        private Action<TaskResult<R>> mDoneAction;

        private Task<TaskResult<R>> mTask;

        /// <summary>
        /// Set in the continuation before OnFinish runs, so IsDone reports true even if OnFinish or
        /// the callback then throws.
        /// </summary>
        private bool mIsComplete = false;

        /// <summary>
        /// Runs in the continuation's finally block, after the done callback, even when that
        /// callback throws; RunOnStack uses it to start the next queued step.
        /// </summary>
        public Action FinalAction = null;

        /// <summary>
        /// When true, the callback goes through Dispatcher.Invoke, which blocks the continuation
        /// until the UI thread has run it; a subclass can set it false to call back on the pool
        /// thread.
        /// </summary>
        protected bool mCallBackRunOnUIThread = true;

        protected abstract R Go();

        public string ID { get; set; }

        /// <summary>
        /// Only the parameterless constructor assigns ID, so a task built here keeps a null ID
        /// unless one is set.
        /// </summary>
        public BaseTask(Action<TaskResult<R>> action)
        {
            this.mDoneAction = action;
        }

        public BaseTask()
        {
            var rd = new Random(Guid.NewGuid().GetHashCode());
            // The ID is the type name, then the timestamp, then a random number from 1000 to 9999,
            // for example "FooTask" + timestamp + "4821". Seeding Random from a new Guid's hash
            // gives each instance its own seed, even for tasks created in the same tick.
            this.ID = this.GetType().Name + DateUtils.getTimeStamp().ToString() + rd.Next(1000, 9999).ToString("D4");
        }

        /// <summary>
        /// Returns this so the callback can be chained before ExecAsync.
        /// </summary>
        public BaseTask<R> SetDoneAction(Action<TaskResult<R>> action)
        {
            this.mDoneAction = action;
            return this;
        }

        public void ExecAsync()
        {
            // The Task is created unstarted, so the continuation is attached before the work can
            // finish.
            this.mTask = new Task<TaskResult<R>>(Exec);
            this.mTask.ContinueWith(res =>
            {
                try
                {
                    try
                    {
                        // Any exception from OnFinish or the callback is caught below and dropped,
                        // so FinalAction still runs.
                        this.mIsComplete = true;
                        OnFinish(res.Result);
                        if (this.mCallBackRunOnUIThread)
                        {
                            if (this.mDoneAction != null)
                                RunOnUIThread(() => { this.mDoneAction(res.Result); });
                        }
                        else
                        {
                            this.mDoneAction?.Invoke(res.Result);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    this.FinalAction?.Invoke();
                }
            });
            this.mTask.Start();
        }

        protected virtual void OnException(Exception ex)
        {
        }

        /// <summary>
        /// Runs Go synchronously on the calling thread and returns the result without invoking any
        /// callbacks.
        /// </summary>
        public TaskResult<R> Exec()
        {
            var taskResult = new TaskResult<R>();
            try
            {
                taskResult.Data = this.Go();
                // IsSucceed is set only after Go returns; on any exception it is left unset.
                taskResult.IsSucceed = true;
            }
            catch (TaskException e)
            {
                OnException(e);
                // A TaskException keeps the code it was thrown with; every other exception gets
                // code "1" below.
                taskResult.ErrCode = e.ErrorCode;
                taskResult.ErrMsg = e.Message;
                taskResult.Exception = e;
                OpDetailUtils.Get().put("Windows自助购-任务事件", this.GetType().Name + "任务失败：" + e.Message);
                LogHelper.Warn("TaskExecTaskException", e);
            }
            catch (Exception e)
            {
                OnException(e);
                taskResult.ErrCode = "1";
                taskResult.ErrMsg = e.Message;
                taskResult.Exception = e;
                LogHelper.Warn("TaskExecException", e);
                OpDetailUtils.Get().put("Windows自助购-任务事件", this.GetType().Name + "任务异常：" + e.Message);
            }

            return taskResult;
        }

        /// <summary>
        /// Serializes the whole result to JSON and logs it as an error when it did not succeed; an
        /// override that skips base also skips this log.
        /// </summary>
        protected virtual void OnFinish(TaskResult<R> result)
        {
            var msg = "Task finish >>>> " + this.GetType().ToString() + ":\r\n\t\t" + JsonConvert.SerializeObject(result);
            if (result.IsSucceed)
            {
                
                Logger.Log(msg);
            }
            else
            {
                Logger.Error(msg);
            }
        }

        protected bool IsEmpty(string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Always throws, so nothing after a call to Error in Go runs.
        /// </summary>
        protected void Error(string errMsg, string code = "1")
        {
            throw new TaskException(errMsg, code);
        }

        protected ParamsMap Map()
        {
            return new ParamsMap();
        }

        protected ParamsMap Map(string key, string value)
        {
            return new ParamsMap().Put(key, value);
        }

        protected void CheckResult(BaseResult result)
        {
            // A null response is reported as a network failure; a non-null result that did not
            // succeed throws with the server's message.
            if (result == null) Error("网络不给力");
            if (result != null && !result.IsSucceed()) Error(result.getErrMsg());
        }

        protected void CheckResult<TD>(TaskResult<TD> result)
        {
            if (!result.IsSucceed) Error(result.ErrMsg);
        }

        protected void Sleep(long time)
        {
            // The cast keeps only the low 32 bits of the value, so a value above int.MaxValue
            // becomes a different number.
            Sleep((int)time);
        }

        protected void Sleep(int time)
        {
            System.Threading.Thread.Sleep(time);
        }

        public bool IsDone()
        {
            return mIsComplete;
        }

        protected void RunOnUIThread(Action action)
        {
            // Needs a running WPF Application; Invoke returns only after the action has finished
            // on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        public virtual void RunOnStack(Action onNextAction)
        {
            // FinalAction is replaced, not added to, so an earlier FinalAction is discarded.
            this.FinalAction = onNextAction;
            this.ExecAsync();
        }

        public void OnDiscard()
        {
            // Only logs the type name; the task is not run.
            LogHelper.Warn("任务被丢弃：" + this.GetType().Name, null);
        }
    }
}
