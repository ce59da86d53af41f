/*
 * The shared response envelope. Success means errcode is exactly "0", and "NEED_QUERY" marks a
 * payment still in progress. The methods are virtual, and IsSucceed goes through getCode(), so a
 * subclass that overrides getCode also changes the success test.
 */
using weltator.util;
using System;

namespace weltator.net.Result
{
    public class BaseResult
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public virtual string getErrMsg()
        {
            return errmsg;
        }
        public virtual string getCode()
        {
            return errcode;
        }
        public virtual bool NeedQuery()
        {
            return !string.IsNullOrEmpty(errcode) && errcode.Equals("NEED_QUERY");
        }
        public virtual bool IsSucceed()
        {
            return !string.IsNullOrEmpty(getCode()) && getCode().Equals("0");
        }
    }
}
