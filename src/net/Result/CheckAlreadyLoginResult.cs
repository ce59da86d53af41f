/*
 * already() is true only when return_data is present and login_status is 1; getLoginMsg gives null
 * when return_data is missing.
 */
using weltator.net.Result;

namespace weltator.net.result
{
    public class CheckAlreadyLoginResult : BaseResult
    {
        public Result return_data { get; set; }
        public bool already()
        {
            return return_data != null && return_data.login_status == 1;
        }
        public string getLoginMsg()
        {
            return return_data?.login_msg;
        }

        public class Result
        {
            public int login_status { get; set; }
            public string login_msg { get; set; }
        }
    }
}
