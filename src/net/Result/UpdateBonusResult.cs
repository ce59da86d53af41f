/*
 * Returns the updated bonus and wallet balances as text.
 */
using weltator.net.Result;
using weltator.util;
using System;

namespace weltator.net.result
{
    public class UpdateBonusResult : BaseResult
    {
        public String bonus { get; set; }
        public String wallet { get; set; }
    }
}
