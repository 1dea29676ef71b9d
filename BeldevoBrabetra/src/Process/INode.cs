using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// Wraps a Node row; callers share the row and must not submit changes through it.
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// 返回node对应的数据库行；严禁调用SubmitChanges
        /// </summary>
        Node DBRow{ get; }

        /// <summary>
        /// 结点ID
        /// </summary>
        int ID { get; }

        /// <summary>
        /// 节点类型
        /// </summary>
        int NodeType { get; set; }

        /// <summary>
        /// 节点说明
        /// </summary>
        string Alias { get; set; }

        /// <summary>
        /// 作业id
        /// </summary>
        int JobID { get; set; }

        /// <summary>
        /// 该节点在作业中的索引
        /// </summary>
        int JobNodeID { get; set; }
        /// <summary>
        /// 图形位置
        /// </summary>
        float[] BoundBox { get; set; }
        /// <summary>
        /// 节点状态
        /// </summary>
        DBNodeStatus Status { get; set; }
        /// <summary>
        /// 由node解析node属性，不包含关系属性
        /// </summary>
        NodeDetail CopyInfo();

        /// <summary>
        /// 由info设置node属性，不包含关系属性
        /// </summary>
        void SetInfo(NodeDetail info);
    }
}
