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

        /// <summary>The job does not exist.</summary>
        public const int JobNotExist = 1;
        /// <summary>The process does not exist.</summary>
        public const int ProcessNotExist = 2;
        /// <summary>The process already has its operation.</summary>
        public const int OpExist = 3;
        /// <summary>The job is being deleted.</summary>
        public const int JOBDELETING = 4;
    }
}
