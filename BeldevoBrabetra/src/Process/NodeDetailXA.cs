/*
 * Declares DataContract node detail types: an empty base over NodeDetail, a subtype of it with one
 * serialized bool, and a non-generic JTPNode that fixes JTPNode's detail type to NodeDetailNull
 * and forwards both constructors.
 */
using System.Runtime.Serialization;

namespace Beldevo.Brabetra.Process
{
    #region 基本未知节点细节
    [DataContract]
    public class NodeDetailNull : NodeDetail
    {
    }
    #endregion

    #region 基本印后节点细节

    [DataContract]
    public class NodeDetailPMP : NodeDetailNull
    {
        [DataMember]
        public bool IsPMPSpecial { get; set; }
    }

    #endregion
   
    #region 基本确定工作节点细节
    public class JTPNode : JTPNode<NodeDetailNull>
    {
        public JTPNode()
			: base()
        {
        }

        public JTPNode(DB.Node node)
			: base(node)
        {
        }

    }
    #endregion
}
