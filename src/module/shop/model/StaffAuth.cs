namespace weltator.module.shop.model
{
    public class StaffAuth
    {
        public string name { get;set;} = "";
        public string value { get; set; } = "否"; //是或否 
    } 
}
