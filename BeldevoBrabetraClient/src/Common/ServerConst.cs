using System; 

namespace Beldevo.Brabetra.Client.Common
{
	/// <summary>
	/// 公用的常量类
	/// </summary>
	public class ServerConst
	{
        /// <summary> Server 返回成功 </summary>
        public const String RESPONSE_OK     = "0";
        /// <summary> Server 返回失败 </summary>
        public const String RESPONSE_ERROR  = "-1";

        /// <summary> 客户端和服务器端的"无"值 </summary>
        public const String NONE = "NONE";
	}
}
