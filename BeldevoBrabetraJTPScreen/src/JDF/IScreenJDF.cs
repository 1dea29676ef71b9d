using System;

namespace Beldevo.Brabetra.JTP.Screen.JDF
{
	/// <summary>
	/// Field prefixes group settings: G general, S standard mark, A additional information; Int32
	/// flags act as on/off switches.
	/// </summary>
	public struct MarkInfoParam
	{
		public Int32 G_DeviceColorMode; //输出颜色
		public string G_MediaBox;   //页面大小 没用
		public string G_FontName; //字体名称
		public int G_FontSize;  //字体大小

		public Int32 S_Enable;   //标记内容
		public string S_stdinfo;    //色标 

		public Int32 A_Enable;     //附加信息
		/// <summary>
		/// Holds an ADDITIONALMARK_POS value.
		/// </summary>
		public Int32 A_MarkPos;		//附加信息位置
		public Int32 A_EnFileInfo;		//文件信息
		public Int32 A_EnCurrentTime;		//当前时间
		public Int32 A_EnComments;		//用户评论
		public Int32 A_EnColorBar;  //是否输出拼色标
		public float A_ColorbarBox;  //拼色标宽
		public Int32 A_EnRipInfo;  //激光信息
		public string A_FileName;      //文件名
		public string A_Comments;		//用户评论
		public string A_Seps;		//拼色   多
		public string A_ComSpot;       //专色信息
		public string A_RipInfo;      //激光信息

		public Int32 A_EnScrFileInfo;		//低档文件信息
		public string A_SrcFileInfo;      //低档文件信息
	}


	/// <summary>
	/// Right gets the next value after Left, which is 4.
	/// </summary>
	public enum ADDITIONALMARK_POS
	{
		MarkInfoPos_Default = 0,
		MarkInfoPos_Top = 1,
		MarkInfoPos_Bottom = 2,
		MarkInfoPos_Left = 3,
		MarkInfoPos_Right
	};
}
