/*
 * A task run with a continuation to call next, or discarded.
 */
using System;
using weltator.module.runnable.task;

namespace weltator.module.runnable
{
    public interface StackTask
    {
        void RunOnStack(Action onNextAction);
        void OnDiscard();
    }
}
