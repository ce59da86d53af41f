using weltator.module.member.model;

namespace weltator.module.shop.model
{
    public class VipInfo
    {
        public string vip_no;//会员编号
        public string name;
        public string tel;
        public string bt_no;//面部特征绑定条形码

        public VipInfo(Member member)
        {
            this.vip_no = member.vip_no;
            this.name = member.name;
            this.tel = member.tel;
            this.bt_no = member.bt_no;
        }

    }
}
