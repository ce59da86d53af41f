using weltator.module.runnable.task;
using weltator.module.runnable.task.result;
using weltator.util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

/// <summary>
/// 运行ui界面或者执行任务
/// </summary>
namespace weltator.module.runnable
{
    public class TaskManager
    {
        private static TaskManager sInstance;
        const string DEF_QUEUE_TAG = "DEF_QUEUE_TAG";
        private Map<string, List<StackTask>> mMapTaskStack;
        private Map<string, int> mMapMaxNum;

        private TaskManager()
        {
            this.mMapTaskStack = new Map<string, List<StackTask>>();
            this.mMapMaxNum = new Map<string, int>();
            //设置线程池最大线程数
            ThreadPool.SetMaxThreads(200, 50);
        }

        public static TaskManager Get()
        {
            return sInstance ?? (sInstance = new TaskManager());
        }

        public void Enqueue<T>(BaseTask<T> task)
        {
            task.ExecAsync();
        }

        public void Enqueue<T>(BaseTask<T> task, Action<TaskResult<T>> action)
        {
            task.SetDoneAction(action);
            task.ExecAsync();
        }

        public void Add2Stack(StackTask task, string queueTag= DEF_QUEUE_TAG, int maxCount=50)
        {
            lock (queueTag)
            {
                Map<string, List<StackTask>> taskStack = this.mMapTaskStack;
                if (!taskStack.ContainsKey(queueTag))
                {
                    taskStack.Put(queueTag, new List<StackTask>(), KeyAlreadyExistAction.REPLACE);
                }
                this.mMapMaxNum.Put(queueTag, maxCount, KeyAlreadyExistAction.REPLACE);
                List<StackTask> tasks = taskStack.Get(queueTag);
                tasks.Add(task);
                if (tasks.Count > maxCount)
                {
                    // Drops the older half of the waiting tasks; the first one is running.
                    for (int i = tasks.Count / 2; i > 0; i--)
                    {
                        tasks[1]?.OnDiscard();
                        tasks.RemoveAt(1);
                    }
                }
                if (tasks.Count == 1)
                {
                    this.CheckAndRunStack(queueTag);
                }
            }
        }

        private void CheckAndRunStack(string queueTag= DEF_QUEUE_TAG)
        {
            lock (queueTag)
            {
                Map<string, List<StackTask>> stackMap = this.mMapTaskStack;
                if (!stackMap.ContainsKey(queueTag)) return;
                List<StackTask> queue = stackMap.Get(queueTag);

                if (queue.Count > 0)
                {
                    StackTask task = queue[0];
                    task?.RunOnStack(() =>
                    {
                        queue.Remove(task);
                        this.CheckAndRunStack(queueTag);
                    });
                }
            }
        }

        /**
         * 在界面主线程运行
         * @param runnable
         */
        public static void RunOnUiThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        /**
         * 在界面主线程延迟运行,默认runOnUiThread=true：在Ui线程执行；false:新线程执行
         * @param runnable
         * @param delay 毫秒
         */
        public static void PostDelay(System.Action action, int delay = 50, bool runOnUiThread = true)
        {
            Timer timer = new Timer(delay);
            timer.Elapsed += (o, e) =>
            {
                timer.Stop();
                if (runOnUiThread)
                {
                    RunOnUiThread(action);
                }
                else
                {
                    action.Invoke();
                }
            };
            timer.Start();
        }

        public static void Countdown(Func<int, bool> actionEveryTime,int count, int step = 1, int delaySecond = 1)
        {
            Timer timer = new Timer(delaySecond * 1000);
            timer.Elapsed += (o, e) =>
            {
                count -= step;
                bool? run = actionEveryTime?.Invoke(count);
                if (run.Value || count <= 0)
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }

        static Map<string, Timer> mMapTimer = new Map<string, Timer>();

        public static void CoverTask(Action action,  int interval, string queueTag)
        {
            lock ("lock")
            {
                if (mMapTimer.ContainsKey(queueTag))
                {
                    RemoveTimerTask(queueTag);
                }
                if (!mMapTimer.ContainsKey(queueTag))
                {
                    mMapTimer.Put(queueTag, new Timer(interval), KeyAlreadyExistAction.REPLACE);
                }
                Timer timer = mMapTimer.Get(queueTag);
                timer.Elapsed += (o, e) =>
                {
                    RemoveTimerTask(queueTag);
                    action?.Invoke();
                };
                timer.Start();
            }
        }
        static void RemoveTimerTask(string queueTag)
        {
            lock ("lock")
            {
                Timer timer = mMapTimer.Get(queueTag);
                mMapTimer.Remove(queueTag);
                timer.Close(); timer.Stop();
            }
        }

    }
}
