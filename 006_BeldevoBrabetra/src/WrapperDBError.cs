using System;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// 数据库操作次数达到上限异常
    /// </summary>
    [Serializable()]
    public class WrapperDBError : Exception
    {
        /// <summary>
        /// The message is fixed, and the specific failure travels in Code.
        /// </summary>
        public WrapperDBError(int errCode)
            : base("Elecroc database operation failure") { Code = errCode; }
        /// <summary>
        /// 获取失败错误码
        /// </summary>
        public int Code { get; private set; }
    }
}
