/*
 * Pre-run checks for an imposition job that record a failure in the shared static ErrorCode, which
 * HasError then reports. Callers pass in booklet cover flags, template part names against resource
 * part names, and page-separation and custom-mark flags. Each check sets ErrorCode when it fails
 * and returns a result that the caller reads together with HasError. CheckMix runs its tests in a
 * fixed order and stops at the first hit. The mark tests build each mark's UNC key through
 * ServerName, which reads the local machine registry on every call.
 */
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    public class CheckBeforeRun
    {
        /// <summary>
        /// 存放run最初步流程的错误码
        /// </summary>
        public static ErrorCode ErrorCode { get;set;}

        /// <summary>
        /// 是否有错误
        /// </summary>
        public static bool HasError {
            get
            {
                // None of the methods shown ever sets ErrorCode back to NoError, so once a check
                // fails HasError stays true until a caller resets it.
                return ErrorCode == ErrorCode.NoError ? false : true;
            }
        }
        /// <summary>
        /// 设置feeder是否模糊背
        /// </summary>
        /// <param name="tpls"></param>
        /// <param name="feeder"></param>
        public static void FeederSetDBT(List<ITemplate> tpls, IPageFeed feeder)
        {
            bool isContainBack = false;
            foreach (ITemplate t in tpls)
            {
                // The first template that gives a non-null answer decides. Templates returning
                // null are skipped, and if all of them do, the feeder is left unchanged. Templates
                // and feeder are cast to TTemplate and PageFeed.
                bool? result = (t as TTemplate).IsContainBack();
                if (result != null)
                {
                    isContainBack = (bool)result;
                    (feeder as PageFeed).SetDBT(isContainBack);
                    break;
                }
            }
        }

        /// <summary>
        /// 检查页数是否小于封面页数
        /// </summary>
        /// <param name="bookletParam"></param>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        public static bool CheckPageNumWithCover(BookletImpoParam bookletParam, int pageNum)
        {
            // Each enabled cover slot counts as one page, so coverPageNum ranges from 0 to 4. For
            // example, FrontCover and BackCover set gives 2, so pageNum 1 fails with
            // PageNumTooLittle and 2 passes.
            int coverPageNum = 0;
            coverPageNum += bookletParam.FrontCover ? 1 : 0;
            coverPageNum += bookletParam.FrontCover2 ? 1 : 0;
            coverPageNum += bookletParam.BackCover ? 1 : 0;
            coverPageNum += bookletParam.BackCover3 ? 1 : 0;
            if (pageNum < coverPageNum)
            {
                ErrorCode = ErrorCode.PageNumTooLittle;
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// 检查节点名称对应情况
        /// 
        /// a）模板>资源>>放弃；
        /// b）模板资源完全对应 --通过
        /// c）模板资源完全不对应
        /// 
        /// 自定义至少有一个需要有名称
        /// </summary>
        /// <param name="consume">模板</param>
        /// <param name="partNamePageID">提供资源的PDF</param>
        /// <returns></returns>
        public static bool CheckPartName(List<Dictionary<string, int>> consume, Dictionary<string, List<int>> partNamePageID)
        {
            // 自定义部分的名称为空
            bool empytDefinedName = false;
            // An empty dictionary also counts as all-empty, because All is true when there are no
            // entries. In that case no matching is done and the method returns true.
            empytDefinedName = partNamePageID.All((o) => { return String.IsNullOrEmpty(o.Key); });
            
            // 自定义部分的名称全不为空
            bool fullFilledDefinedName = false;
            if (!empytDefinedName)
            {
                fullFilledDefinedName = partNamePageID.All((o) => { return !String.IsNullOrEmpty(o.Key); });
            }
            // Names that are partly empty and partly filled are rejected. The return value is
            // always empytDefinedName, so true means every resource name is empty. False comes
            // back both on a mismatch and on a full match, and only ErrorCode tells them apart.
            if (empytDefinedName == false && fullFilledDefinedName == false)
            {
                ErrorCode = ErrorCode.PartNameNotMatch;
                return empytDefinedName;
            }
            
            if (empytDefinedName == false)
            {
                // Every part name used by any template must exist in the resources, and every
                // resource name must appear in every template dictionary. The first miss sets the
                // matching error code.
                foreach(Dictionary<string, int> dic in consume)
                {
                    foreach(KeyValuePair<string, int> pair in dic)
                    {
                        if (partNamePageID.ContainsKey(pair.Key) == false)
                        {
                            ErrorCode = ErrorCode.PartNameNotFoundInRes;
                            return empytDefinedName;
                        }
                    }
                }
                foreach (KeyValuePair<string, List<int>> dicRes in partNamePageID)
                {
                    foreach (Dictionary<string, int> dicTpl in consume)
                    {
                        if (dicTpl.ContainsKey(dicRes.Key) == false)
                        {
                            ErrorCode = ErrorCode.PartNameNotFoundInTemplate;
                            return empytDefinedName;
                        }
                    }
                }
            }
            return empytDefinedName;

        }
        /// <summary>
        /// 混合拼大页及拼开页
        /// 连续集版和综合经版
        /// </summary>
        /// <param name="p"></param>
        /// <param name="CustomMarkNames"></param>
        /// <returns></returns>
        public static bool CheckMix(ImpoParam p, List<string> CustomMarkNames)
        {

            string lostname = "";
            // The order matters: the mark-lost test runs before the two tests that index the mark
            // pool directly, and those would throw KeyNotFoundException on a missing key. Returns
            // true on the first problem found.
            if (isPageMixed(p.PageSeparation))
            {
                ErrorCode = ErrorCode.Mix_Impo;
                return true;
            }
            if(isCustomMarkLost(p.CustomMarkPool,ref lostname,CustomMarkNames))
            {
                ErrorCode = ErrorCode.Mark_Lost;
                return true;
            }

            if(isCustomMarkMixed(p.CustomMarkPool,CustomMarkNames))
            {
                ErrorCode = ErrorCode.Mix_Mark;
                return true;
            }
            if(isPageCustomMixed(p.PageSeparation,p.CustomMarkPool,CustomMarkNames))
            {
                ErrorCode = ErrorCode.Mix_Mark;
                return true;
            }
            return false;
        }



        /// <summary>
        /// 是否包涵这个标记
        /// </summary>
        /// <param name="markNames"></param>
        /// <param name="mark"></param>
        /// <returns></returns>
        private static bool ContainMark(List<string> markNames,string mark)
        {
            foreach(string name in markNames)
            {
                // Matches by suffix, so any name ending with mark counts, not only an exact match.
                if(name.EndsWith(mark))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 连续集版与综合经版混拼
        /// </summary>
        /// <param name="spec"></param>
        /// <returns></returns>
        private static bool isPageMixed(List<bool> spec)
        {
            // True only when the list holds both values; an empty list, or one holding a single
            // value, is not mixed.
            if(spec.Contains(true)&&spec.Contains(false))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 有一个自定义标志丢失
        /// </summary>
        /// <param name="spec"></param>
        /// <returns></returns>
        private static bool isCustomMarkLost(Dictionary<string,bool> spec,ref string lostname,List<string> CustomMarkNames)
        {
            List<string> markfullnames = spec.Keys.ToList();
            string name;
            foreach(string markname in CustomMarkNames)
            {

                // Pool keys are expected as uppercase UNC paths; for server srv and mark m1 this
                // gives \\SRV\ELECROC\MARKS\M1.
                name = @"\\" + ServerName() + @"\Elecroc\Marks\" + markname;
                name = name.ToUpper();
                if(!markfullnames.Contains(name))
                {
                    lostname = name;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 混拼有省略标记如1_01_M1_M2和1001_02_01_M1拼一起 去掉省略的都是01 
        /// </summary>
        /// <param name="spec"></param>
        /// <returns></returns>
        private static bool isCustomMarkMixed(Dictionary<string,bool> spec,List<string> CustomMarkNames)
        {
            bool signshow=false, signhide=false;
            string name;
            foreach (string markname in CustomMarkNames)
            {

                name = @"\\" + ServerName() + @"\Elecroc\Marks\" + markname;
                name = name.ToUpper();
                // Indexing throws if a name is absent from the pool, which CheckMix rules out by
                // running isCustomMarkLost first.
                if (spec[name])
                {
                    signshow = true;
                }
                else
                {
                    signhide = true;
                }
            }
            // Mixed means at least one mark is shown and at least one is hidden; all shown or all
            // hidden passes.
            if(signshow)
            {
                if(signhide)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool isPageCustomMixed(List<bool> spec, Dictionary<string, bool> markspec,List<string> CustomMarkNames)
        {
            // Only the first page-separation flag and the first custom mark are compared. The
            // result is true when they disagree, e.g. spec[0] true with that mark hidden, or
            // spec[0] false with it shown. Empty inputs give false.
            if (spec.Count > 0 && CustomMarkNames.Count > 0)
            {
                string customerMarkName = @"\\" + ServerName() + @"\Elecroc\Marks\" + CustomMarkNames[0];
                customerMarkName = customerMarkName.ToUpper();
                if (spec[0] == true)
                {
                    return !(markspec[customerMarkName]);
                }
                else
                {
                    return markspec[customerMarkName];
                }
            }
            return false;
        }
        /// <summary>
        /// 取服务器名
        /// </summary>
        /// <returns></returns>
        private static string ServerName()
        {
            String ServerName;
            // Read on every call. A missing key throws, and the key is closed in the finally block
            // even if reading the value fails.
            RegistryKey foundKey//e7服务器名称
                = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Brabetra");
            if (foundKey == null)
                throw (new Exception("Unexpected !"));
            try
            {
                ServerName = (string)foundKey.GetValue("Server", "");
                if (ServerName == null)
                    throw (new Exception("Unexpected !"));
            }
            finally
            {
                foundKey.Close();
            }
            return ServerName;
        }
    }
}
