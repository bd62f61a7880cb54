namespace MailChatControl
{
    /// <summary>
    /// 服务器接口返回结果
    /// </summary>
    public class MCServerResult
    {
        /// <summary>
        /// 返回码（0为成功）
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 错误标识
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 同步标识
        /// </summary>
        public string SyncToken { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSucceed
        {
            get
            {
                return (0 == Code) && string.IsNullOrEmpty(Error);
            }
        }

        /// <summary>
        /// 服务器应答本身的结果（由ForRunReturnCheckJson填写）
        /// </summary>
        internal MCServerResult mcsrAsyncResult;

        /// <summary>
        /// 取服务器应答本身的结果；没有应答时为本结果
        /// </summary>
        /// <returns></returns>
        public MCServerResult AsyncResult()
        {
            return mcsrAsyncResult ?? this;
        }
    }

    /// <summary>
    /// 带结果数据的服务器接口返回结果
    /// </summary>
    public class MCServerResult<T> : MCServerResult
    {
        /// <summary>
        /// 结果数据
        /// </summary>
        public T Result { get; set; }

        public MCServerResult()
        {
        }

        /// <summary>
        /// 复制返回码、错误、信息和同步标识
        /// </summary>
        public MCServerResult(MCServerResult mcsrResult)
        {
            Code = mcsrResult.Code;
            Error = mcsrResult.Error;
            Message = mcsrResult.Message;
            SyncToken = mcsrResult.SyncToken;
        }
    }

    /// <summary>
    /// 带两个结果数据的服务器接口返回结果
    /// </summary>
    public class MCServerResult<T1, T2> : MCServerResult
    {
        public T1 Result1 { get; set; }

        public T2 Result2 { get; set; }
    }
}
