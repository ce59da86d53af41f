using weltator.net.Result;

namespace weltator.net.resultt
{
    /// <summary>
    /// The envelope whose payload comes under data rather than result.
    /// </summary>
    public class LorsaliaResult<T> : BaseResult
    {
        public T data { get; set; }
    }
}
