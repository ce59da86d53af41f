/*
 * Exception that carries a string ErrorCode alongside its message, with the code defaulting to
 * "1".
 */
using System;

namespace weltator.util
{
    public class TaskException : Exception
    {
        public TaskException(String message,String code="1") : base(message)
        {
            this.ErrorCode = code;
        }

        public string ErrorCode { get; set;}
    }
}
