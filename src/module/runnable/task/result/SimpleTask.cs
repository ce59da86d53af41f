/*
 * Wraps an Action as a task: Go runs it when it is set, and OnFinish is overridden to do nothing
 * with the result.
 */
using System;

namespace weltator.module.runnable.task.result
{
    public class SimpleTask : BaseTask<bool>
    {
        public Action action { get; set; }

        public SimpleTask(Action action)
        {
            this.action = action;
        }
        protected override bool Go()
        {
            action?.Invoke();
            return false;
        }

        protected override void OnFinish(TaskResult<bool> result)
        {
        }
    }
}
