/*
 * Result of a print job, holding only whether it succeeded.
 */
namespace weltator.module.runnable.task.result
{
    public class PrintTaskResult
    {
        public bool Succeed;
    }
}
