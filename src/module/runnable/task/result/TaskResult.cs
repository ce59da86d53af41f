using System;

using Newtonsoft.Json;

namespace weltator.module.runnable.task.result
{
    /// <summary>
    /// 任务返回结果
    /// </summary>
    /// <typeparam name="T">返回结果数据泛型</typeparam>
    public sealed class TaskResult<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        [JsonProperty(PropertyName = "errcode")]
        public string ErrCode { get; set; } = "0";

        /// <summary>
        /// 提示信息
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 否是成功,errcode = 0
        /// </summary>
        public bool IsSucceed
        {
            // ErrCode starts as "0", so a new result counts as succeeded. Only the exact string
            // "0" is success; null, empty or any other code is failure.
            get => !string.IsNullOrEmpty(ErrCode) && ErrCode.Equals("0");
            // Setting true writes "0" and false writes "1", so any previous code is overwritten.
            set => ErrCode = value ? "0" : "1";
        }

        /// <summary>
        /// 程序级异常
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// 返回结果数据泛型
        /// </summary>
        public T Data { get; set; }
    }
}
