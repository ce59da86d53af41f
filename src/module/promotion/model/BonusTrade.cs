namespace weltator.module.promotion.model
{
    /// <summary>
    /// 积分换购 result for one unit: the money taken off and the points it costs.
    /// </summary>
    public class BonusTrade
    {
        public float reduce_price { get; set; }
        public float trade_bonus { get; set; }
    }
}
