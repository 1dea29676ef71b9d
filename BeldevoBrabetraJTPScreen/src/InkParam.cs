/*
 * Serializable bundle of ink output settings: screening resolution, output path, version,
 * separator, image encoding, rotation, and front/back merge or binding flags.
 */
using System;

namespace Beldevo.Brabetra.JTP.Screen
{
    [Serializable]
    public struct InkParam
    {
	    public float fInkRes ;    //加网精度组
	    public string strInkPath ;//网点输出路径
        public string strVersion; 
	    public bool bMergeFaceBack ;
	    public bool bBindFaceBack;
	    public string strSepChar;
        public string strImageEncode;
	    public int nRotate;
	    public bool bCIPRotate;
    }
}
