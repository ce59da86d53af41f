namespace weltator.module.runnable.task
{
    /// <summary>
    /// The target of DiJieOsd's Task alias, which that file does not use further.
    /// </summary>
    public class Task
    {
    }
}
