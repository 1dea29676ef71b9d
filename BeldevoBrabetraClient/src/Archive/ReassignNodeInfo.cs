/*
 * Record of one node reassignment that pairs a node's id and name with the JTP it was assigned to.
 * Fields are set only in the constructor and only the id is exposed; the rest leaves only through
 * the text built by ToString.
 */
namespace Beldevo.Brabetra.Client.Archive
{

    using DBSvc;

    /// <summary>
    /// 重分配节点记录。
    /// <para>分配节点记录由节点id，节点名称，节点指派的JTPClass三部分组成，格式如下：</para>
    /// <para>nodeId:nodeName|jtpId:jtpType:jtpName:jtpMachineName</para>
    /// </summary>
    public class ReassignNodeInfo
    {
        private int nodeId;
        private string nodeName;

        private JTPClass assignedJtp;

        public ReassignNodeInfo(int nodeId, string nodeName, JTPClass jtp)
        {
            this.nodeId = nodeId;
            this.nodeName = nodeName;
            this.assignedJtp = jtp;
        }

        public int NodeID
        {
            get
            {
                return this.nodeId;
            }
        }

        /// <summary>
        /// Example: node 5 named N, assigned to JTP 2 of type 1 named J on machine M, gives
        /// "5:N|2:1:J:M". No separator inside the names is escaped, and a null JTP makes this
        /// throw.
        /// </summary>
        public override string ToString()
        {
            return this.nodeId + ":" + this.nodeName + "|" + this.assignedJtp.JtpID + ":" + this.assignedJtp.JtpType
                   + ":" + this.assignedJtp.Name + ":" + this.assignedJtp.MachineName;
        }
    }
}
