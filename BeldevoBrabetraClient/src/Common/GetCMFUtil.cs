/*
 * Reads a device-parameter text block from a package file through the native CmmPackage.dll and
 * wraps it in an INIFileAccessor, caching the result by full file path. An uncached call creates a
 * package instance, opens the file and reads the parameters into a 2048-character buffer. The
 * finally block then closes and destroys the instance. Failures return null and are not cached, so
 * a later call retries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.Client.BakMgr;

namespace Beldevo.Brabetra.Client.Common
{
    public class GetCMFUtil
    {
        /// <summary>
        /// The cache is static, shared by all requests and never cleared, so each file is read
        /// natively once per application domain.
        /// </summary>
        public static IDictionary<string, INIFileAccessor> dict = new Dictionary<string, INIFileAccessor>();

        //C接口函数（CmmPackage.dll)
        [DllImport("CmmPackage.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr CreatePackageInst(string tempPath);
        [DllImport("CmmPackage.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int OpenPackage(IntPtr pInst, string packName, int nColorMode);
        [DllImport("CmmPackage.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int ReadDeviceParamEx(IntPtr pInst, int iDataID, ref StringBuilder param);
        [DllImport("CmmPackage.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int ClosePackage(IntPtr pInst);
        [DllImport("CmmPackage.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int DestroyPackageInst(IntPtr pInst);
        //函数
        public static INIFileAccessor getCMFInfo(string name, string jtpID, string path1)
        {
            // path1 is joined directly to jtpID, so it needs its own trailing separator: path1
            // CMF\ and jtpID 5 give {ServerRoot}\Resources\CMF\5\{name}.
            string path = ElecrocSvc.Instance.ServerRoot + "\\Resources\\" + path1 + jtpID;
            string fileName = Path.Combine(path, name);
            INIFileAccessor iFileAccessor = null;
            if (dict.TryGetValue(fileName, out iFileAccessor)) return iFileAccessor;


            IntPtr pInst = IntPtr.Zero;
            try
            {
                string tempPath = ElecrocSvc.Instance.ServerRoot + "\\Resources\\TEMP\\";
                //初始化包对象
                pInst = CreatePackageInst(tempPath);
                if (pInst == IntPtr.Zero) return null;
                //打开包
                int hFileHandle = OpenPackage(pInst, fileName, 1);

                //读取配置文件内容
                //读取参数信息
                StringBuilder buffer = new StringBuilder(2048);
                ReadDeviceParamEx(pInst, hFileHandle, ref buffer);
                // An empty read returns null without caching.
                if (buffer.Length == 0) return null;
                iFileAccessor = new INIFileAccessor(buffer.ToString());
                dict.Add(fileName, iFileAccessor);
                return iFileAccessor;
            }
            catch
            {
                return null;
            }
            finally
            {
                // Close and destroy run on every exit from the try, including the early returns.
                ClosePackage(pInst);
                DestroyPackageInst(pInst);
            }
        }
    }
}
