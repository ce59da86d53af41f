namespace weltator.net.Result
{
    /// <summary>
    /// The envelope whose payload comes under data rather than result.
    /// </summary>
    public class LorsaliaResult<T> : BaseResult
    {
        public T data { get; set; }
    }
}
