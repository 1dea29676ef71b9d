using System.Xml;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.JTP;

namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// A node bound to a job ticket.
    /// </summary>
    public interface IJTPNode : INode
    {
        /// <summary>
        /// 对应的作业票对象
        /// </summary>
        JTPClass JTP { get; set; }
        /// <summary>
        /// 对应作业票的编号
        /// </summary>
        int? JtpID { get; }
        /// <summary>
        /// 对应作业票的类型
        /// </summary>
        byte JtpType { get; }

        /// <summary>
        /// 用于生产作业票JDF参数
        /// </summary>
        XmlElement Parameter { get; set; }
    }
}
