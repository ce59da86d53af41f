using weltator.net.result;

namespace weltator.net.Result
{
    /// <summary>
    /// The reply to a member wallet payment, sent to the same endpoint as a code payment.
    /// </summary>
    public class VipPayResult : MicroPayResult
    {
    }
}
