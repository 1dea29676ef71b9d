using System;
using System.IO;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// Carries one separation bitmap rename: the colour it belongs to, plus its path before and
    /// after renaming.
    /// </summary>
    [Serializable]
    public class BmpRenameArgs:EventArgs
    {
        /// <summary>
        /// 分色名，原始分色名，由于决定文件名，因此不要处理它
        /// </summary>
        public string Color {get;set;}
        /// <summary>
        /// 原始文件名
        /// </summary>
        public string OriginPathName {get;set;}
        /// <summary>
        /// 新文件名
        /// </summary>
        public string FinalPathName {get;set;}

        /// <summary>
        /// 原始文件名，不包含路径
        /// </summary>
        public string OriginFile { get { return Path.GetFileName(OriginPathName); } }

        /// <summary>
        /// 新文件名，不包含路径
        /// </summary>
        public string FinalFile { get { return Path.GetFileName(FinalPathName); } }
    }
}
