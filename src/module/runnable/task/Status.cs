using System.Threading.Tasks;

namespace weltator.module.runnable.task
{
    /// <summary>
    /// PRE is the first member with value 0, so default(Status) is PRE.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Default task status.
        /// </summary>
        PRE,

        /// <summary>
        /// Task is currently running. 
        /// </summary>
        DOWNLOADING,

        /// <summary>
        /// Task completed execution successfully.
        /// </summary>
        COMPLETED
    }
}
