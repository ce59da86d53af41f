/*
 * A new LocalConfig, which ShopConfigUtils creates when nothing is stored, has printing after
 * handover switched on.
 */
namespace weltator.module.shop.model
{
    //本地软件配置
    public class LocalConfig
    {
        public bool print_after_handover { get; set; } = true;
    }
}
